/*
 * Tests the CLAHE filter on noisy and flat images, and the colour tracker's start, follow, lose
 * and reset rules on 160×120 frames with a 30×30 patch. Tracking runs in native code, which the
 * test reaches through Module1 and the tracker's native pointer. The test sets the private frame
 * counter by reflection to test the timed reset.
 */
using System;
using System.Drawing;
using System.Linq;
using Atd1TrackerCpp;
using Filter;
using Xunit;

namespace Atd1.Tests
{
    public class FilterTests
    {
        /// <summary>
        /// Standard deviation of the green channel, at byte 1 of each BGR pixel, which stands for
        /// all channels in grey images.
        /// </summary>
        private static double Spread(byte[] bgr)
        {
            var g = Enumerable.Range(0, bgr.Length / 3).Select(i => (double)bgr[i * 3 + 1]).ToArray();
            var mean = g.Average();
            return Math.Sqrt(g.Average(v => (v - mean) * (v - mean)));
        }

        [Fact]
        public void ClaheRaisesLowContrastAndLeavesAFlatImageFlat()
        {
            const int w = 256, h = 192;
            var random = new Random(1);
            var ramp = new byte[w * h * 3];
            // Noise from 120 to 135, as the upper bound of Next is excluded. The low spread has to
            // more than double after the in-place Apply.
            for (var i = 0; i < w * h; i++) ramp[i * 3] = ramp[i * 3 + 1] = ramp[i * 3 + 2] = (byte)random.Next(120, 136);
            var before = Spread(ramp);
            var clahe = new ClaheFilter();
            clahe.Apply(ramp, w, h);
            Assert.True(Spread(ramp) > before * 2);

            var flat = Enumerable.Repeat((byte)90, w * h * 3).ToArray();
            // A flat image must stay a single value, though not necessarily 90.
            clahe.Apply(flat, w, h);
            Assert.Single(flat.Distinct());
        }

        private const int W = 160, H = 120;

        /// <summary>
        /// The 30×30 patch at (x,y) gets the given colour, and the rest is B 200, G 120, R 60.
        /// </summary>
        private static byte[] Frame(int x, int y, byte b, byte g, byte r)
        {
            var bgr = new byte[W * H * 3];
            for (var j = 0; j < H; j++)
            for (var i = 0; i < W; i++)
            {
                var inPatch = i >= x && i < x + 30 && j >= y && j < y + 30;
                bgr[(j * W + i) * 3] = inPatch ? b : (byte)200;
                bgr[(j * W + i) * 3 + 1] = inPatch ? g : (byte)120;
                bgr[(j * W + i) * 3 + 2] = inPatch ? r : (byte)60;
            }
            return bgr;
        }

        [Fact]
        public unsafe void TrackerFollowsAFacePatchAndLosesItWhenItsColourChanges()
        {
            var tracker = new Atd1Tracker(0.5, 0.5, false);
            // Fail is true before any Start.
            Assert.True(tracker.Fail(W, H));
            Assert.True(tracker.Start(Frame(20, 30, 120, 160, 220), W, H, new Rectangle(20, 30, 30, 30)));
            Assert.False(tracker.Fail(W, H));

            // The follow and lose rules run in the native half; DetectData's result is WPF's.
            fixed (byte* p = Frame(32, 38, 120, 160, 220))
                Assert.True(Module1.TrackerTrack(tracker.nativePointer, p, W, H));
            Assert.Equal(32, tracker.nativePointer->X);
            Assert.Equal(38, tracker.nativePointer->Y);
            // At the same position, a patch whose colour changed is lost, and Fail then stays
            // true.
            fixed (byte* p = Frame(32, 38, 60, 200, 60))
                Assert.False(Module1.TrackerTrack(tracker.nativePointer, p, W, H));
            Assert.True(tracker.Fail(W, H));
        }

        [Fact]
        public void FailResetsOnAResolutionChangeAndAtTheFixedTime()
        {
            var tracker = new Atd1Tracker(0.5, 0.5, true) { resetIntervalFrame = 2 };
            var frame = Frame(20, 30, 120, 160, 220);
            Assert.True(tracker.Start(frame, W, H, new Rectangle(20, 30, 30, 30)));
            // A frame height that differs from the start makes Fail true.
            Assert.True(tracker.Fail(W, H + 1));

            Assert.True(tracker.Start(frame, W, H, new Rectangle(20, 30, 30, 30)));
            // processed is a private field set by reflection, and renaming it would break this.
            // With resetIntervalFrame 2, a count of 2 still passes, 3 makes Fail true, and Fail
            // stays true afterwards.
            typeof(Atd1Tracker).GetField("processed", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(tracker, 2);
            Assert.False(tracker.Fail(W, H));
            typeof(Atd1Tracker).GetField("processed", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(tracker, 3);
            Assert.True(tracker.Fail(W, H));
            Assert.True(tracker.Fail(W, H));
        }
    }
}
