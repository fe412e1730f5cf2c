/*
 * Holds process-wide static switches for internal debug assertions; ResetDebugOptionsToDefault
 * puts them back to their intended defaults.
 */
using System.Reflection.Adds;
using Microsoft.VisualStudio.Debugger.Metadata;

using Ilrun;

namespace Microsoft.VisualStudio.VIL.DebuggerHost
{
    /// <summary>
    /// This class manages VIL internal debugging options.
    /// </summary>
    internal class DebugOptions
    {
        /// <summary>
        /// Until this runs, both auto-properties read false, so
        /// AssertOnWrongNumberOfGenericArgumentsForEvaluateFunctionFakeValues is only true after a
        /// reset.
        /// </summary>
        internal static void ResetDebugOptionsToDefault()
        {
            AssertOnCorAssemblyWithNoManifestModule = false;
            AssertOnWrongNumberOfGenericArgumentsForEvaluateFunctionFakeValues = true;
        }
        
        internal static bool AssertOnCorAssemblyWithNoManifestModule { get; set; }

        internal static bool AssertOnWrongNumberOfGenericArgumentsForEvaluateFunctionFakeValues
        {
            get;
            set;
        }
    }
}
