/*
 * Checks BetaDistOperatorCs (fitting, tail thresholds, shifting, density crossings and the peak)
 * against closed forms and against MathNet's Beta distribution as the reference.
 */
using System;
using System.Linq;
using BetaDistOperator;
using MathNet.Numerics.Distributions;
using Xunit;

namespace Atd1.Tests
{
    public class BetaDistOperatorTests
    {
        [Fact]
        public void EmBetaFitsTheHeavierComponentOfAMixture()
        {
            // A fixed seed makes the samples repeatable: 700 from Beta(8,2), with mean 0.8, and
            // 300 from Beta(2,8), with mean 0.2. Values are clamped to [1e-4, 1−1e-4] so that none
            // is exactly 0 or 1.
            var random = new Random(7);
            var heavy = new Beta(8, 2, random).Samples().Take(700);
            var light = new Beta(2, 8, random).Samples().Take(300);
            var datas = heavy.Concat(light).Select(x => Math.Min(Math.Max(x, 1e-4), 1 - 1e-4)).ToArray();

            var fit = BetaDistOperatorCs.Fitting(datas);

            Assert.InRange(BetaDistOperatorCs.GetMu(fit), 0.75, 0.85);
            Assert.InRange(fit[0], 5.5, 11);
            Assert.InRange(fit[1], 1.3, 3);
        }

        [Fact]
        public void ThresholdByFarAndFarAgree()
        {
            // For Beta(2,5) the threshold is where the upper tail holds 0.05 of the mass.
            var param = new[] { 2.0, 5.0 };
            var threshold = BetaDistOperatorCs.GetThresholdByFar(0.05, param);
            Assert.InRange(threshold, 0.5, 0.65);
            // The tail from the threshold just holds more than the asked share, one step up less.
            Assert.True(BetaDistOperatorCs.GetFar(threshold, param) > 0.05);
            Assert.True(BetaDistOperatorCs.GetFar(threshold + 0.01, param) <= 0.05);

            // A first shape value below 1 makes the density at zero infinite.
            var steep = new[] { 0.5, 5.0 };
            // MathNet's 95% quantile is the reference. The operator's answer may fall up to 0.02
            // below it.
            var quantile = Beta.InvCDF(0.5, 5, 0.95);
            Assert.InRange(BetaDistOperatorCs.GetThresholdByFar(0.05, steep), quantile - 0.02, quantile);
            Assert.InRange(BetaDistOperatorCs.GetFar(0.2, steep), 1 - Beta.CDF(0.5, 5, 0.2) - 0.02, 1 - Beta.CDF(0.5, 5, 0.2) + 0.02);
        }

        [Fact]
        public void ShiftKeepsTheVarianceAndMovesTheMean()
        {
            // Beta(2,2) has mean 0.5 and variance 4/(16·5) = 0.05. Beta(2.28,1.52) has mean
            // 2.28/3.8 = 0.6 and variance 3.4656/(14.44·4.8) = 0.05.
            var shifted = BetaDistOperatorCs.GetBetaParamByShift(0.1, new[] { 2.0, 2.0 });
            Assert.Equal(2.28, shifted[0], 6);
            Assert.Equal(1.52, shifted[1], 6);
        }

        [Fact]
        public void CrossPointsAreFoundInsideTheUnitIntervalOrReportedMissing()
        {
            // The densities of Beta(2,5) and Beta(4,2) cross once inside (0,1). At that point both
            // give the same height, and the ranged search over [0.2,0.8] finds the same point.
            var a = new[] { 2.0, 5.0 };
            var b = new[] { 4.0, 2.0 };
            var all = BetaDistOperatorCs.GetCrossPointByAnotoherDist(a, b);
            Assert.Single(all);
            Assert.InRange(all[0], 0.3, 0.6);
            Assert.Equal(BetaDistOperatorCs.GetY(all[0], a), BetaDistOperatorCs.GetY(all[0], b), 6);
            Assert.Equal(all[0], BetaDistOperatorCs.GetCrossPointByAnotoherDist(a, b, new[] { 0.2, 0.8 }), 6);
            // No crossing between 0.6 and 0.9: the ranged overload catches the search's exception.
            Assert.Equal(-1, BetaDistOperatorCs.GetCrossPointByAnotoherDist(a, b, new[] { 0.6, 0.9 }));
        }

        [Fact]
        public void PeakOfBeta2And5IsAtOneFifth()
        {
            // The mode (a−1)/(a+b−2) = 1/5. The density there is 0.2·0.8⁴·30 = 0.08192·30 =
            // 2.4576, as B(2,5) = 1/30.
            var peak = BetaDistOperatorCs.GetPeakPoint(new[] { 2.0, 5.0 });
            Assert.Equal(0.2, peak[0], 4);
            Assert.Equal(2.4576, peak[1], 3);
        }
    }
}
