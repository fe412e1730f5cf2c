/*
 * Builds a DebuggerBreakpointInfo snapshot from a live EnvDTE Breakpoint3. The public entry first
 * parses the breakpoint's Tag into an identifier and optional additional data, then hands off to
 * an internal builder that copies every setting. Callers that have already parsed the tag call the
 * builder directly.
 */
namespace DebuggerShared.Services
{
    using System;

    public static class BreakpointInfoHelper
    {
        #region BreakpointInfo operations

        /// <summary>
        /// Creates a <see cref="DebuggerBreakpointInfo"/> object from a given <see cref="EnvDTE.Breakpoint3"/> object.
        /// </summary>
        /// <param name="bp">The <see cref="EnvDTE.Breakpoint3"/> to create <see cref="DebuggerBreakpointInfo"/> from.</param>
        /// <returns></returns>
        public static DebuggerBreakpointInfo FromBreakpoint3(EnvDTE90a.Breakpoint3 bp)
        {
            if (bp == null)
                throw new ArgumentNullException("bp");

            BreakpointIdentifier identifier;
            BreakpointInfoAdditionalDataBase additionalData;

            // A tag that does not parse yields no identifier, so no description can be built;
            // FormatException is thrown rather than returning a partial object.
            if (!BreakpointTagHelper.TryParse(bp.Tag, out identifier, out additionalData))
                throw new FormatException("The tag of the specified breakpoint is invalid!");
            
            return FromBreakpoint3Internal(bp, identifier, additionalData);
        }

        internal static DebuggerBreakpointInfo FromBreakpoint3Internal(EnvDTE90a.Breakpoint3 bp, BreakpointIdentifier identifier, BreakpointInfoAdditionalDataBase additionalDataBase)
        {
            // Each value is read once from the live breakpoint, so later edits to bp are not
            // reflected. Enum settings are cast to int, so the snapshot keeps no EnvDTE enum
            // types.
            return new DebuggerBreakpointInfo(identifier)
            {
                Location = BreakpointLocationHelper.FromBreakpoint3(bp),
                AdditionalData = additionalDataBase,
                Type = (int)bp.Type,
                ConditionType = (int)bp.ConditionType,
                Condition = bp.Condition,
                Language = bp.Language,
                HitCountType = (int)bp.HitCountType,
                HitCountTarget = bp.HitCountTarget,
                Enabled = bp.Enabled,
                BreakWhenHit = bp.BreakWhenHit,
                Message = bp.Message,
                FilterBy = bp.FilterBy

            };
        }

        #endregion
    }
}
