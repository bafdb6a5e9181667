using Meta.Numerics.Functions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BetaDistOperator
{
    public class BetaDistOperatorCs
    {
        public static double[] Fitting(double[] datas)
        {
            return EM_Beta(datas);
        }

        private static readonly Func<double[], Func<double, double>> BetaDist = new Func<double[], Func<double, double>>((param) => {
            return new Func<double, double>((x) => {
                // Any parameter array that is not exactly two positive values yields the constant
                // 1 for every x, so a bad fit silently becomes a flat density rather than
                // throwing.
                return param.Length == 2 && param[0] > 0 && param[1] > 0 ?
                    Math.Pow(x, param[0] - 1) * Math.Pow(1 - x, param[1] - 1) / AdvancedMath.Beta(param[0], param[1]) :
                    1;
            });
        });

        /// <summary>
        /// Implementation of EM algorithm for Beta distribution
        /// </summary>
        /// <param name="datas">
        /// Datas which used to calculate paramters of Beta distribution by EM algorithm
        /// The datas must be in 0 to 1
        /// </param>
        /// <returns>
        /// The beta distribution parameters calculated
        /// </returns>
        public static double[] EM_Beta(double[] datas)
        {
            const int k = 2;
            const double eps = 1e-5;
            int itrNum = 0;
            const int itrNumMax = 10000;

            double[] err = { 0.1, 0.9 }; // x_p
            double[] vab = { 0.01, 0.01 }; // sigma_p^2

            var alphabeta = new double[2][];
            for (int i = 0; i < alphabeta.Length; ++i)
            {
                alphabeta[i] = new double[2];
                // Method-of-moments start: with mean 0.1 and variance 0.01, mean*(1-mean)/var - 1
                // = 8, giving alpha 0.8 and beta 7.2; mean 0.9 gives the mirror pair 7.2 and 0.8.
                alphabeta[i][0] = err[i] * (err[i] * (1 - err[i]) / vab[i] - 1);
                alphabeta[i][1] = (1 - err[i]) * (err[i] * (1 - err[i]) / vab[i] - 1);
            }

            double[] xi = { 0.5, 0.5 };
            // Starts at MinValue so the first log-likelihood difference is huge and at least two
            // iterations always run.
            double oldlogparam = double.MinValue;
            var z = new double[2][];
            for (int i = 0; i < z.Length; ++i)
            {
                z[i] = new double[datas.Length];
            }

            var isConverged = false;

            while (!isConverged)
            {
                var EStepResult = EStep(datas, xi, alphabeta, k);
                z = EStepResult.Item1;
                var logparam = EStepResult.Item2;
                var MStepResult = MStep(datas, z, alphabeta, k);
                alphabeta = MStepResult.Item1;
                xi = MStepResult.Item2;

                // Stops when the log-likelihood changes by less than eps, or after itrNumMax
                // passes, whichever comes first.
                if (Math.Abs(logparam - oldlogparam) < eps || itrNum >= itrNumMax)
                    isConverged = true;

                oldlogparam = logparam;
                itrNum++;
            }

            // Returns the parameters of the component with the larger mixing weight; on a tie
            // IndexOf picks the first one.
            var argmaxind = Array.IndexOf(xi, xi.Max());
            return alphabeta[argmaxind];
        }


        /// <summary>
        /// EM algorithm's E-Step
        /// </summary>
        /// <param name="datas">
        /// It is that datas will be used in calculation, in 0 to 1.
        /// </param>
        /// <param name="xi">Mixing proportions</param>
        /// <param name="betaParams">Each paramters of Beta distribution</param>
        /// <param name="k">The number of mixed distribution</param>
        /// <returns>ret[0]: z_nk, ret[1]: logparam</returns>
        static private Tuple<double[][], double> EStep(double[] datas, IList<double> xi, IList<double[]> betaParams, int k)
        {
            // z[0] => model1, z[1] => model2
            var z = new double[k][];
            for (int i = 0; i < z.Length; ++i)
            {
                z[i] = new double[datas.Length];
            }

            for (int i = 0; i < k; ++i)
            {
                // Weighted density of each point under component i; a data value of exactly 0 or 1
                // can give 0 or infinity here, depending on whether the exponent is above or below
                // zero.
                z[i] = Array.ConvertAll(datas, data => 
                    Math.Pow(data, betaParams[i][0] - 1) * 
                    Math.Pow(1 - data, betaParams[i][1] - 1) / 
                    AdvancedMath.Beta(betaParams[i][0], betaParams[i][1]) * xi[i]);
            }

            var sum = new double[datas.Length];
            for (int i = 0; i < sum.Length; ++i)
            {
                // Only the first two components are summed, so this assumes k is 2.
                sum[i] = z[0][i] + z[1][i];
            }

            for (int i = 0; i < k; ++i)
            {
                for (int j = 0; j < datas.Length; ++j)
                {
                    // Turns weighted densities into responsibilities, so the entries for each
                    // point add up to 1; a zero sum gives NaN.
                    z[i][j] /= sum[j];
                }
            }

            // Log-likelihood of the mixture, which is used only for the convergence test.
            var logparam = sum.Sum(val => Math.Log(val));

            return Tuple.Create(z, logparam);
        }
        
        static private Tuple<double[][], double[]> MStep(double[] datas, double[][] z, IList<double[]> betaParams, int k)
        {
            // The new mixing weight is the mean responsibility across all points.
            var newpis = Array.ConvertAll(z, zk => zk.Average());

            var newABvalues = new double[2][];
            for (int i = 0; i < k; ++i)
            {
                newABvalues[i] = new double[2];
            }

            for (int i = 0; i < k; ++i)
            {
                // Fixed-point update for the beta MLE: psi(a) = psi(a+b) + weighted mean of log x,
                // using the previous a+b.
                var psiABsum = AdvancedMath.Psi(betaParams[i][0] + betaParams[i][1]);
                var zxlogavg = WeightedAverage(Array.ConvertAll(datas, Math.Log), z[i]);
                var psiAtemp = psiABsum + zxlogavg;
                newABvalues[i][0] = InvPsi(psiAtemp);
                var zlog1minusxavg = WeightedAverage(Array.ConvertAll(datas, data => Math.Log(1 - data)), z[i]);
                // Beta is updated with the freshly computed alpha rather than the old one, so the
                // order of these two steps matters.
                var psiBtemp = AdvancedMath.Psi(newABvalues[i][0] + betaParams[i][1]) + zlog1minusxavg;
                newABvalues[i][1] = InvPsi(psiBtemp);
            }

            return Tuple.Create(newABvalues, newpis);
        }

        static private double InvPsi(double x)
        {
            // find y which psi(y) - x = 0
            var f = new Func<double, double>((y) => AdvancedMath.Psi(y) - x); 
            // The search is limited to the interval [1e-5, 1000]; if no root lies in that bracket,
            // FindZero may throw, and nothing here catches it.
            return FunctionMath.FindZero(f, Meta.Numerics.Interval.FromEndpoints(Math.Pow(10, -5), 1000));
        }

        static private double WeightedAverage(double[] p1, double[] p2)
        {
            // Weights need not sum to 1; the result is divided by their total.
            return p1.Select((t, n) => t * p2[n]).Sum() / p2.Sum();
        }


        /// <summary>
        /// Get threshold that computed as rank
        /// </summary>
        /// <param name="upperRatio">
        /// The number as proportion of ranking which is multiplied by sum of values from PDF.
        /// In other words, counting from right to left, symbols are assigned within these boundaries as proportions of probabilities.
        /// </param>
        /// <param name="func">
        /// It is used for calculating x coordinate of PDF by y coordinate.
        /// </param>
        /// <returns>
        /// The value calculated as the threshold that base on rank.
        /// If you want to use this as FAR, just match arguments like this
        /// upperRate => FAR_threshold
        /// You will get x coordinate of PDF which equals to distribution of probability for this FAR
        /// By this schemem, we can find probabilistic distribution that FAR_threshold value shows.
        /// </returns>
        public static double GetUpperThreshold(double upperRatio, Func<double, double> func)
        {
            // The density is sampled at 100 points, x = 0.005, 0.01, ..., 0.99; x = 1 is never
            // included. The first point lies half a step in, where a first shape value below 1
            // still gives a finite density.
            double[] arr = new double[100];
            
            for(int i = 0; i < 100; ++i)
            {
                arr[i] = func(Math.Max(i, 0.5) / 100.0);                
            }

            var sum = arr.Sum();

            double far = 0.0;
            int ret = 99;
            // Accumulates density from the right until the tail exceeds upperRatio of the total.
            // For example, if the last five samples alone exceed that share, the loop stops at ret
            // = 95 and returns 0.95.
            for (; ret >= 0; --ret)
            {
                far += func(Math.Max(ret, 0.5) / 100.0);
                if (far > sum * upperRatio)
                    break;
            }

            // If the break never happens (ratio >= 1), ret ends at -1 and the result is -0.01.
            return ret / 100.0;
        }

        /// <summary>
        /// Get x coordinate of PDF from FAR
        /// </summary>
        /// <param name="far">
        /// FAR value which used to find x coordinate
        /// </param>
        /// <param name="betaParam">
        /// Paramters from EM algorithm for Beta distribution.
        /// </param>
        /// <returns>
        /// The value of x coordinates from PDF which satisfied FAR threshold value.
        /// </returns>
        public static double GetThresholdByFar(double far, double[] betaParam)
        {
            return GetUpperThreshold(far, BetaDist(betaParam));
        }

        /// <summary>
        /// Get rank ratio from specific value
        /// </summary>
        /// <param name="point">
        /// It's value which used to find rank ratio
        /// </param>
        /// <param name="betaParam">
        /// Paramters from EM algorithm for Beta distribution
        /// </param>
        /// <returns>
        /// Return rank ratio of point value to PDF probabilistic distribution.
        /// The rank from 0 to 1 means rank 1 to 100.
        /// </returns>
        public static double GetFar(double point, double[] betaParam)
        {
            var distf = BetaDist(betaParam);
            const int cut = 100;
            double[] arr = new double[cut];

            // Sampled on the same points as GetUpperThreshold.
            for(int i = 0; i < 100; ++i)
            {
                arr[i] = distf(Math.Max(i, 0.5) / (double) cut);
            }

            var sum = arr.Sum();
            double far = 0.0;
            // Tail sum over grid points at or above point, so the result steps in 0.01 increments;
            // with point > 0.99 it is 0.
            for (int t = cut - 1; (double) t / (double) cut >= point; --t)
            {
                far += distf(Math.Max(t, 0.5) / (double) cut);
            }

            return far / sum;
        }

        /// <summary>
        /// Get y coordinate of PDF from x coordinate
        /// </summary>
        /// <param name="x">
        /// x coordinate for PDF
        /// </param>
        /// <param name="betaParam">
        /// Beta param from Beta: EM algorithm.
        /// </param>
        /// <returns>
        /// y coordinate of PDF
        /// </returns>
        public static double GetY(double x, double[] betaParam)
        {
            return BetaDist(betaParam)(x);
        }
        
        public static Func<double, double> GetBetaDist(double[] betaParam)
        {
            return BetaDist(betaParam);
        }

        /// <summary>
        /// Get the result of how far the new beta dist will move for the specific point
        /// if the param value of shift meets condition: dist(data_x) - data_y = 0
        /// </summary>
        /// <param name="point">
        /// data location which you want to match
        /// </param>
        public static double GetShiftByPoint(double[] point, double[] betaParam, double start, double end)
        {
            // Variance of the beta distribution, ab/((a+b)^2(a+b+1)); it is held fixed while the
            // mean is shifted.
            var sigma2 = betaParam[0] * betaParam[1] / Math.Pow(betaParam[0] + betaParam[1], 2) / (betaParam[0] + betaParam[1] + 1);
            Func<double, double> newMu = (shift) => (betaParam[0] / (betaParam[0] + betaParam[1])) + shift;
            // Moment inversion for the shifted mean; a mean outside (0,1) or a variance too large
            // makes these non-positive, and BetaDist then returns 1.
            Func<double, double> newAlpha = (shift) => newMu(shift) * (newMu(shift) * (1 - newMu(shift)) / sigma2 - 1);
            Func<double, double> newBeta = (shift) => (1 - newMu(shift)) * (newMu(shift) * (1 - newMu(shift)) / sigma2 - 1);

            // Minimizes the squared gap between the shifted density at point[0] and the target
            // point[1] over [start, end]; the best shift is returned even when no exact match
            // exists.
            return FunctionMath.FindMinimum(
                shiftt => Math.Pow(point[1] - (BetaDist(new double[]{newAlpha(shiftt), newBeta(shiftt)})(point[0])), 2), 
                Meta.Numerics.Interval.FromEndpoints(start, end)).Location;
        }

        /// <summary>
        /// Return new beta dist's parameters according to given shift of mean value
        /// </summary>
        /// <param name="shift">
        /// value that use for moving mean of beta dist
        /// </param>
        /// <param name="prevParam">
        /// original beta dist's param
        /// </param>
        public static double[] GetBetaParamByShift(double shift, double[] prevParam)
        {
            double sigma2 = prevParam[0] * prevParam[1] / Math.Pow(prevParam[0] + prevParam[1], 2) / (prevParam[0] + prevParam[1] + 1);
            double newMu = (prevParam[0] / (prevParam[0] + prevParam[1])) + shift;

            // Same moment inversion as GetShiftByPoint: the variance is kept and the mean moves by
            // shift. For example, a=b=2 has mean 0.5 and variance 0.05; a shift of 0.1 gives mean
            // 0.6 and factor 3.8, so the result is (2.28, 1.52).
            return new double[]{ newMu * (newMu * (1 - newMu) / sigma2 - 1), (1 - newMu) * (newMu * (1 - newMu) / sigma2 - 1) };
        }

        public static List<double> GetCrossPointByAnotoherDist(double[] betaParam1, double[] betaParam2)
        {
            var betaDist1 = BetaDist(betaParam1);
            var betaDist2 = BetaDist(betaParam2);

            var ret = new List<double>();

            for (int i = 0; i < 10; ++i)
            {
                try
                {
                    // The curves are scanned in ten 0.1-wide slices, with at most one crossing
                    // kept per slice; two crossings inside one slice are reported as one or none.
                    var zero = FunctionMath.FindZero(x => betaDist1(x) - betaDist2(x), Meta.Numerics.Interval.FromEndpoints(Math.Max(i / 10.0, -15), Math.Min((i + 1) / 10.0, 12)));
                    // Zeros landing exactly on 0 or 1 are dropped, as are any produced outside
                    // (0,1).
                    if (zero > 0 && zero < 1)
                        ret.Add(zero);
                }
                catch (InvalidOperationException)
                {
                    // There is no cross points
                    continue;
                }
                catch (ArithmeticException)
                {
                    // There is no cross points
                    continue;
                }
            }

            return ret;
        }

        public static double GetCrossPointByAnotoherDist(double[] betaParam1, double[] betaParam2, double[] range)
        {
            var betaDist1 = BetaDist(betaParam1);
            var betaDist2 = BetaDist(betaParam2);

            // -1 signals that no crossing was found in range or the root fell outside (0,1).
            var ret = -1.0;

            try
            {
                var zero = FunctionMath.FindZero(x => betaDist1(x) - betaDist2(x), Meta.Numerics.Interval.FromEndpoints(range[0], range[1]));
                if (zero > 0 && zero < 1)
                    ret = zero;
            }
            catch (InvalidOperationException)
            {
                // There is no cross points
            }
            catch (ArithmeticException)
            {
                // There is no cross points
            }

            return ret;
        }

        public static double GetMu(double[] betaParam)
        {
            return betaParam[0] / (betaParam[0] + betaParam[1]);
        }

        public static double[] GetPeakPoint(double[] betaParam)
        {
            var ret = new double[2];
            // The search covers roughly [0.0005, 0.9995], which avoids the endpoints where the
            // density can be infinite.
            var locMax = FunctionMath.FindMaximum(x => BetaDist(betaParam)(x), Meta.Numerics.Interval.FromMidpointAndWidth(0.5, 1 - Math.Pow(10, -3)));
            ret[0] = locMax.Location;
            ret[1] = locMax.Value;
            return ret;
        }

        public static double GetX(double y, double[] betaParam, double start, double end)
        {
            var f = new Func<double, double>((x) => y - BetaDist(betaParam)(x));
            // FindZero needs y to be crossed within [start, end]; exceptions are not caught here,
            // unlike the cross-point methods.
            return FunctionMath.FindZero(f, Meta.Numerics.Interval.FromEndpoints(start, end));
        }
    }
}
