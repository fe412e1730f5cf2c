using System;

namespace AutoSizingGridView.Helpers
{
    /// <summary>
    /// Comparisons of layout sizes that treat values a few ulps apart as equal, as WPF layout does.
    /// </summary>
    internal static class DoubleUtil
    {
        private const double DblEpsilon = 2.2204460492503131e-016;

        public static bool IsNaN(double value)
        {
            return double.IsNaN(value);
        }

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

        public static bool LessThan(double value1, double value2)
        {
            return value1 < value2 && !AreClose(value1, value2);
        }

        public static bool LessThanOrClose(double value1, double value2)
        {
            return value1 < value2 || AreClose(value1, value2);
        }

        public static double RoundToBetweenZeroAndOne(double value)
        {
            return Math.Max(0, Math.Min(1, value));
        }

        public static bool ArraysAreEqual(double[] values1, double[] values2)
        {
            if (values1.Length != values2.Length)
            {
                return false;
            }
            for (var i = 0; i < values1.Length; i++)
            {
                if (!AreClose(values1[i], values2[i]))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
