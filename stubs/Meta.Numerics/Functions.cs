// Stand-in for Meta.Numerics (not served): the special functions, root finding and extremum
// search that BetaDistOperatorCs calls, handed on to MathNet.Numerics.
using System;
using MathNet.Numerics;
using MathNet.Numerics.RootFinding;

namespace Meta.Numerics.Functions
{
    public static class AdvancedMath
    {
        public static double Beta(double a, double b) => SpecialFunctions.Beta(a, b);

        public static double Psi(double x) => SpecialFunctions.DiGamma(x);
    }

    public class Extremum
    {
        public double Location { get; }
        public double Value { get; }

        internal Extremum(double location, double value)
        {
            Location = location;
            Value = value;
        }
    }

    public static class FunctionMath
    {
        /// <summary>
        /// Root of f inside the interval. Throws ArithmeticException when the endpoints do not
        /// bracket a root or the search does not converge.
        /// </summary>
        public static double FindZero(Func<double, double> f, Interval bracket)
        {
            double a = bracket.LeftEndpoint, b = bracket.RightEndpoint;
            double fa = f(a), fb = f(b);
            if (double.IsNaN(fa) || double.IsNaN(fb) || Math.Sign(fa) * Math.Sign(fb) > 0)
                throw new ArithmeticException("The interval does not bracket a root.");
            if (Brent.TryFindRoot(f, a, b, 1e-12, 1000, out double root)) return root;
            throw new ArithmeticException("The root search did not converge.");
        }

        public static Extremum FindMinimum(Func<double, double> f, Interval range)
        {
            var x = MathNet.Numerics.FindMinimum.OfScalarFunctionConstrained(f, range.LeftEndpoint, range.RightEndpoint, 1e-8);
            return new Extremum(x, f(x));
        }

        public static Extremum FindMaximum(Func<double, double> f, Interval range)
        {
            var x = MathNet.Numerics.FindMinimum.OfScalarFunctionConstrained(v => -f(v), range.LeftEndpoint, range.RightEndpoint, 1e-8);
            return new Extremum(x, f(x));
        }
    }
}
