// Stand-in for Meta.Numerics (not served): the Interval that BetaDistOperatorCs builds.
namespace Meta.Numerics
{
    public struct Interval
    {
        public double LeftEndpoint { get; }
        public double RightEndpoint { get; }

        private Interval(double a, double b)
        {
            LeftEndpoint = a < b ? a : b;
            RightEndpoint = a < b ? b : a;
        }

        public static Interval FromEndpoints(double a, double b) => new Interval(a, b);

        public static Interval FromMidpointAndWidth(double midpoint, double width) =>
            new Interval(midpoint - width / 2.0, midpoint + width / 2.0);
    }
}
