using System;

namespace SolvaVex.Infrastructure.Common.UI.Utils
{
    /// <summary>
    /// Comparisons of layout sizes that treat values a few ulps apart as equal, as WPF layout does.
    /// </summary>
    public static class DoubleUtil
    {
        private const double DblEpsilon = 2.2204460492503131e-016;

        public static bool AreClose(double value1, double value2)
        {
            if (value1 == value2)
            {
                return true;
            }
            var eps = (Math.Abs(value1) + Math.Abs(value2) + 10.0) * DblEpsilon;
            var delta = value1 - value2;
            return -eps < delta && eps > delta;
        }

        public static bool GreaterThan(double value1, double value2)
        {
            return value1 > value2 && !AreClose(value1, value2);
        }
    }
}
