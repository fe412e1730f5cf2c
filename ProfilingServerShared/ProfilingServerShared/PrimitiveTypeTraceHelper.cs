using System;
using System.Linq;

namespace ProfilingServerShared
{
    /// <summary>
    /// Rebuilds primitive type values from their raw parts.
    /// </summary>
    public static class PrimitiveTypeTraceHelper
    {
        /// <summary>
        /// Builds a decimal from its four 32-bit parts.
        /// </summary>
        public static decimal TurnToDecimal(int lo, int mid, int hi, int flags)
        {
            return new decimal(new int[] { lo, mid, hi, flags });
        }

        /// <summary>
        /// The constructor taking the raw ulong is private. We now ask manually for the ctor we want
        /// </summary>
        /// <param name="ticks"></param>
        /// <returns></returns>
        public static DateTime TurnToDateTime(ulong ticks)
        {
            return (DateTime)typeof(DateTime).GetConstructors(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Single(ctor => ctor.GetParameters().Length == 1 && ctor.GetParameters().First().ParameterType == typeof(ulong))
                .Invoke(new object[] { ticks });
        }

    }
}
