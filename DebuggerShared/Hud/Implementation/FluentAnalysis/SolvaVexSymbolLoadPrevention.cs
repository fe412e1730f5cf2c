/*
 * At startup, puts a fixed wildcard pattern for the product's own DLLs at the front of the
 * debugger's symbol exclusion list, reading and writing it through the internal debugger string
 * option. Existing entries are kept after it, separated by a semicolon, and the pattern is added
 * only when the list does not contain it already.
 */
using System;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Hud.Implementation.FluentAnalysis
{
    class SolvaVexSymbolLoadPrevention : IStartable
    {
        private const string solvavexExclusion = "SolvaVex*.dll";
        public void Start()
        {
            var debuggerInternal = Services.VisualStudioServices.DebuggerInternal;
            const Services.Debugger.DEBUGGER_STRING_OPTIONS Id = Services.Debugger.DEBUGGER_STRING_OPTIONS.DBG_OPT_SYMBOL_EXCLUDE_LIST;
            debuggerInternal.GetDebuggerStringOption(Id, out string exclusionList);
            if (!exclusionList.Contains(solvavexExclusion))
                debuggerInternal.SetDebuggerStringOption(Id, string.IsNullOrEmpty(exclusionList) ? solvavexExclusion : solvavexExclusion + ";" + exclusionList);
        }

        /// <summary>
        /// Never assigned, so it is always false.
        /// </summary>
        public bool CanWaitForIdle { get; }
    }
}
