/*
 * Tests FRSDKWrapper's wFaceRecognition on a synthetic 320×200 BGR image with two faces: detection
 * rectangles, registration with a group id, similarity scores, a dictionary file that a second
 * instance reloads, deletion, and error codes for an empty image. The internal static helpers
 * build the image, crops and parameters that DetectorTests also uses. Each test writes its
 * dictionary to a new temporary file.
 */
using System;
using System.IO;
using System.Linq;
using FRSDKWrapper;
using Xunit;

namespace Atd1.Tests
{
    public class FaceRecognitionTests
    {
        /// <summary>
        /// Crop assumes that its source is this W wide.
        /// </summary>
        private const int W = 320, H = 200;

        /// <summary>Dark background, a bright face with dark eyes at the left and a grey face with a dark mouth at the right.</summary>
        internal static byte[] TwoFaces()
        {
            // Three bytes per pixel, all channels equal, so every pixel is grey.
            var bgr = new byte[W * H * 3];
            for (var y = 0; y < H; y++)
            for (var x = 0; x < W; x++)
            {
                // Background is 30. The left face is 230 with two 120 eyes. The right face is 170
                // with a band of 100 for the mouth where 120 < y < 130 and |x−230| < 15. The
                // ellipses do not overlap: x spans 40–120 and 200–260.
                byte v = 30;
                if (InEllipse(x, y, 80, 100, 40, 55))
                    v = (byte)(InEllipse(x, y, 65, 85, 7, 5) || InEllipse(x, y, 95, 85, 7, 5) ? 120 : 230);
                if (InEllipse(x, y, 230, 100, 30, 45))
                    v = (byte)(y > 120 && y < 130 && Math.Abs(x - 230) < 15 ? 100 : 170);
                // Pixel (x,y) starts at byte (y·W+x)·3.
                bgr[(y * W + x) * 3] = bgr[(y * W + x) * 3 + 1] = bgr[(y * W + x) * 3 + 2] = v;
            }
            return bgr;
        }

        /// <summary>
        /// The ellipse test sums the squared offsets scaled by each radius and checks that the sum
        /// is at most 1. The casts avoid integer division. Example: (120,100) against the left face
        /// gives 40²/40² + 0 = 1, which is inside.
        /// </summary>
        private static bool InEllipse(int x, int y, int cx, int cy, int rx, int ry) =>
            (x - cx) * (x - cx) / (double)(rx * rx) + (y - cy) * (y - cy) / (double)(ry * ry) <= 1;

        internal static wImage Image(byte[] bgr, int w, int h) =>
            new wImage { Width = w, Height = h, ImageData = bgr, BytesPerPixel = 3 };

        /// <summary>
        /// Each of the h rows copies w·3 bytes starting at (x0, y0+row) of a W-wide source.
        /// Crop(…,20,20,120,160) covers x 20–139 and y 20–179, around the whole left face.
        /// </summary>
        internal static byte[] Crop(byte[] bgr, int x0, int y0, int w, int h)
        {
            var crop = new byte[w * h * 3];
            for (var y = 0; y < h; y++) Array.Copy(bgr, ((y0 + y) * W + x0) * 3, crop, y * w * 3, w * 3);
            return crop;
        }

        internal static wParameter Parameter(string path, int minFaceWidth) => new wParameter
        {
            Path = path,
            Parameter = new wFaceDetectParameter
            {
                TrackEnable = false,
                DetectParameter = new wDetectParameter { Level = wDetectionSensitivity.STANDARD, MinFaceWidth = minFaceWidth, MaxFaceWidth = -1 }
            }
        };

        [Fact]
        public void DetectsRegistersScoresAndKeepsFacesInTheDictionary()
        {
            // A new file name per run keeps runs from sharing a dictionary.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dic");
            var parameter = Parameter(path, 40);
            var fr = new wFaceRecognition();
            Assert.True(fr.wInitialize(parameter).IsSuccess());

            var bgr = TwoFaces();
            Assert.True(fr.wDetectFace(Image(bgr, W, H), parameter.Parameter.DetectParameter, out var faces).IsSuccess());
            Assert.Equal(2, faces.Length);
            var left = faces.Single(f => f.Face.Rect.X < 160);
            var right = faces.Single(f => f.Face.Rect.X > 160);
            // The rectangles are the ellipses' bounding boxes. On the left, x 40–120 is 81 wide
            // and y 45–155 is 111 high. On the right, x 200–260 is 61 and y 55–145 is 91.
            Assert.Equal(new[] { 40, 45, 81, 111 }, new[] { left.Face.Rect.X, left.Face.Rect.Y, left.Face.Rect.Width, left.Face.Rect.Height });
            Assert.Equal(new[] { 200, 55, 61, 91 }, new[] { right.Face.Rect.X, right.Face.Rect.Y, right.Face.Rect.Width, right.Face.Rect.Height });

            // The left face, cut out with some background round it, is registered.
            Assert.True(fr.wRegisterFaceData(Image(Crop(bgr, 20, 20, 120, 160), 120, 160), parameter.Parameter.DetectParameter, 3, out var registered).IsSuccess());
            var uuid = registered.Registration.Uuid;
            Assert.False(string.IsNullOrEmpty(uuid));
            Assert.Equal(3, registered.Registration.GroupId);
            Assert.True(fr.wGetAllRegistrations(out var all).IsSuccess());
            Assert.Equal(new[] { uuid }, all.Select(r => r.Uuid));

            // MaxItemCnt 1 gives one candidate per face. Only the left face scores above 950, and
            // the right one stays below 700.
            Assert.True(fr.wGetSimilarity(Image(bgr, W, H), faces, new wSimilarityParameter { MaxItemCnt = 1 }, out var matches).IsSuccess());
            Assert.Equal(2, matches.Length);
            // Results are matched to faces through Face equality with the detected ones.
            var leftMatch = matches.Single(m => m.Face.Equals(left.Face));
            var rightMatch = matches.Single(m => m.Face.Equals(right.Face));
            Assert.Equal(uuid, leftMatch.Data.Single().Registration.Uuid);
            Assert.True(leftMatch.Data[0].SimilarityScore > 950);
            Assert.True(rightMatch.Data[0].SimilarityScore < 700);
            // The same query again gives equal results, found as keys of a set; the two faces differ.
            Assert.True(fr.wGetSimilarity(Image(bgr, W, H), faces, new wSimilarityParameter { MaxItemCnt = 1 }, out var repeated).IsSuccess());
            Assert.Equal(matches, repeated);
            Assert.Contains(repeated[0], new System.Collections.Generic.HashSet<wMatchingResult>(matches));
            Assert.NotEqual(leftMatch, rightMatch);

            // A second recogniser on the same dictionary still knows the face.
            var again = new wFaceRecognition();
            Assert.True(again.wInitialize(Parameter(path, 40)).IsSuccess());
            Assert.True(again.wGetAllRegistrations(out var reloaded).IsSuccess());
            Assert.Equal(new[] { uuid }, reloaded.Select(r => r.Uuid));

            Assert.True(again.wDeleteFaceData(uuid).IsSuccess());
            Assert.True(again.wGetAllRegistrations(out var none).IsSuccess());
            Assert.Empty(none);
            // Deleting the same uuid twice fails the second time.
            Assert.False(again.wDeleteFaceData(uuid).IsSuccess());
            // The file is deleted only after both instances have been terminated.
            Assert.True(fr.wTerminate().IsSuccess());
            Assert.True(again.wTerminate().IsSuccess());
            File.Delete(path);
        }

        [Fact]
        public void NarrowFacesAreLeftOutAndAnEmptyImageGivesAnErrorCode()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dic");
            // With a minimum width of 70 only the left face, 81 wide, stays; the right one, 61
            // wide, is left out.
            var parameter = Parameter(path, 70);
            var fr = new wFaceRecognition();
            Assert.True(fr.wInitialize(parameter).IsSuccess());

            Assert.True(fr.wDetectFace(Image(TwoFaces(), W, H), parameter.Parameter.DetectParameter, out var faces).IsSuccess());
            Assert.Equal(81, faces.Single().Face.Rect.Width);

            // A default wImage has no data. It gives an IMAGE category error and an empty face
            // array, not null.
            var err = fr.wDetectFace(new wImage(), parameter.Parameter.DetectParameter, out var nothing);
            Assert.False(err.IsSuccess());
            Assert.Equal(wERROR_CODE.wERROR_CATEGORY.IMAGE, err.category);
            Assert.Empty(nothing);
            Assert.False(fr.wRegisterFaceData(new wImage(), parameter.Parameter.DetectParameter, 0, out _).IsSuccess());
        }
    }
}
