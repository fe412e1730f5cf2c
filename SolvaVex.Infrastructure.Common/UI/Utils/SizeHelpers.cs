using System;
using System.Windows;

namespace SolvaVex.Infrastructure.Common.UI.Utils
{
    public static class SizeHelpers
    {
        /// <summary>
        /// Combines two sizes dimension by dimension, e.g. (d1, d2) => d1 + d2 for widths side by side.
        /// </summary>
        public static Size AggregateSizes(Size size1, Size size2, Func<double, double, double> aggregateWidth, Func<double, double, double> aggregateHeight)
        {
            return new Size(aggregateWidth(size1.Width, size2.Width), aggregateHeight(size1.Height, size2.Height));
        }
    }
}
