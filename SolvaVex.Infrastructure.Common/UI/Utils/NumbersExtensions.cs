/*
 * Range checks on unsigned numbers that include both bounds: 5u.IsBetween(1, 5) is true.
 */
namespace SolvaVex.Infrastructure.Common.UI.Utils
{
    public static class NumbersExtensions
    {
        #region IsBetween
        /// <summary>
        /// The uint is compared with int bounds after both are widened to long, so negative bounds
        /// work: 0u.IsBetween(-1, 3) is true.
        /// </summary>
        public static bool IsBetween(this uint num, int start, int end)
        {
            return num >= start && num <= end;
        }
        public static bool IsBetween(this ulong num, ulong start, ulong end)
        {
            return num >= start && num <= end;
        }
        #endregion

    }
}
