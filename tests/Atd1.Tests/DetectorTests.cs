/*
 * Tests level presets that write groups of detector settings, FaceDetector's hold on its face
 * dictionary, and the similarity store that learns Beta parameters. All tests share
 * Settings.Default, so the preset test reloads it at the end. The dictionary test builds its file
 * with the FaceRecognitionTests helpers.
 */
using System;
using System.IO;
using System.Linq;
using Atd1Detector;
using Atd1Detector.Results;
using BetaDistOperator;
using FRSDKWrapper;
using Xunit;
using Settings = Atd1Detector.Properties.Settings;

namespace Atd1.Tests
{
    public class DetectorTests
    {
        [Fact]
        public void LevelPresetsWriteTheirSettingsOnlyOnAChange()
        {
            // Settings.Default is one shared instance, so values written here are seen by other
            // tests until Reload.
            var sets = Settings.Default;
            var certification = new CertificationLevel();
            Assert.Equal(Level5.低, certification.Value);
            // One change writes the level name, both similarity thresholds and the shift for 0.78.
            // It then recomputes the cross point: the general exist distribution is shifted and
            // crossed with the faund one between the two peaks, which is the same sequence rebuilt
            // below.
            certification.Value = Level5.高;
            Assert.Equal("高", sets.SimpleCertificationLevel);
            Assert.Equal(0.78, sets.MinFaceSimilarity, 10);
            Assert.Equal(0.81, sets.MinTrackingSimilarity, 10);
            Assert.Equal(ProbModelResults.GetBataDistSiftValue(0.78), sets.BetaDistShiftValue, 10);
            var exist = BetaDistOperatorCs.GetBetaParamByShift(sets.BetaDistShiftValue, new[] { sets.GeneralExistAlpha, sets.GeneralExistBeta });
            var faund = new[] { sets.GeneralFaundAlpha, sets.GeneralFaundBeta };
            Assert.Equal(BetaDistOperatorCs.GetCrossPointByAnotoherDist(exist, faund,
                new[] { BetaDistOperatorCs.GetPeakPoint(exist)[0], BetaDistOperatorCs.GetPeakPoint(faund)[0] }), sets.ProbModelCrossPoint, 10);

            // The same level again writes nothing.
            sets.MinFaceSimilarity = 0.5;
            certification.Value = Level5.高;
            Assert.Equal(0.5, sets.MinFaceSimilarity);

            // The object is built only for its setter, which writes the three detection values for
            // 中低.
            new DetectionLevel { Value = Level5.中低 };
            Assert.Equal(0.08, sets.DetectFaceSkinRatio);
            Assert.Equal(0.95, sets.TrackingResetSkinRatio);
            Assert.Equal(1, sets.TrackingResetHistDistance);

            // The speed presets set the posterior threshold and the FPS name: 高 gives 0.65 and
            // High, 低 gives 0.71 and Low.
            new DeterminationSpeed { Value = Level3.高 };
            Assert.Equal(0.65, sets.PostProbThreshold);
            Assert.Equal("High", sets.FPS);
            new DeterminationSpeed { Value = Level3.低 };
            Assert.Equal(0.71, sets.PostProbThreshold);
            Assert.Equal("Low", sets.FPS);
            // Reload drops the values changed here in memory and reads the stored ones back.
            sets.Reload();
        }

        [Fact]
        public void TheDictionaryOutlivesALibraryFailureAndItsRemovalLeavesAWorkingLibrary()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dic");
            // The library builds a dictionary file with the left face registered. It is closed
            // before FaceDetector opens the same file.
            var fr = new wFaceRecognition();
            Assert.True(fr.wInitialize(FaceRecognitionTests.Parameter(path, 40)).IsSuccess());
            Assert.True(fr.wRegisterFaceData(FaceRecognitionTests.Image(FaceRecognitionTests.Crop(FaceRecognitionTests.TwoFaces(), 20, 20, 120, 160), 120, 160),
                FaceRecognitionTests.Parameter(path, 40).Parameter.DetectParameter, 0, out _).IsSuccess());
            fr.wTerminate();

            var detector = new FaceDetector(path);
            Assert.Equal(1, detector.RegistFaceCount);
            // The library fails once; the registered face is read again from the same file.
            var library = (wFaceRecognition)typeof(FaceDetector).GetProperty("_frInstance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(detector);
            library.wTerminate();
            Assert.Empty(detector.RegistFaceIds);
            Assert.Equal(1, detector.RegistFaceCount);

            // Removing the dictionary leaves a library that works on an empty one.
            Assert.True(detector.RemoveDictionary());
            Assert.False(File.Exists(path));
            Assert.Equal(0, detector.RegistFaceCount);
            detector.Dispose();
        }

        [Fact]
        public void SimilaritiesAreKeptSavedLoadedAndLearnt()
        {
            var random = new Random(3);
            var kept = new SimiralitiesForLearning();
            // Values are 0.6 + 0.35·√U, in [0.6,0.95). The mean of √U is 2/3, so the mean is about
            // 0.6 + 0.233 = 0.833, which the learnt fit should match. Of the 1200 values, the
            // queue keeps 1000.
            for (var i = 0; i < 1200; i++) kept.EnQueue(0.6 + 0.35 * Math.Sqrt(random.NextDouble()));
            Assert.Equal(1000, kept.GetQueueByArray().Length);

            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
            kept.Save(path);
            var loaded = new SimiralitiesForLearning();
            loaded.Load(path);
            File.Delete(path);
            // Values are compared after rounding to 12 places, so a text round trip may change the
            // last digits.
            Assert.Equal(kept.GetQueueByArray().Select(v => Math.Round(v, 12)), loaded.GetQueueByArray().Select(v => Math.Round(v, 12)));

            var param = loaded.Learning();
            Assert.Equal(2, param.Length);
            Assert.InRange(BetaDistOperatorCs.GetMu(param), 0.8, 0.9);
        }
    }
}
