/*
 * Offers a quick action on a type declaration that deletes every breakpoint in the current
 * document whose position lies within the declaration's code range. CanExecuteImpl enables the
 * action only if one of the document's breakpoint locations falls inside that range. ExecuteImpl
 * walks the debugger's full breakpoint collection, keeps those in the same file and range, and
 * deletes them. Because the range spans the whole declaration, breakpoints in nested types are
 * removed too.
 */
using System.ComponentModel.Composition;
using System.Linq;
using Dbg = EnvDTE.Debugger;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using SafeDebuggerShared.Services.Telemetries;
using DebuggerShared.ContextActions.DeclarationActions;
using SolvaVex.Infrastructure.Common.Extensions;
using Microsoft.VisualStudio.TextManager.Interop;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Commands.QuickActions.Declaration
{
    /// <summary>
    /// Removes all breakpoints inside a class declaration
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared), Export]
    public class RemoveAllBreakpointsInClassDeclarationCommand : OzCommand<DeclarationContextData>
    {
        #region Overrides of OzCommand<DeclarationContextData>

        public override TelemetryAction GetTelemetryAction(DeclarationContextData context)
        {
            return TelemetryAction.FeatureRemoveAllBreakpointsInClass;
        }

        /// <summary>
        /// Only type declarations qualify; the range check uses positions from
        /// GetBreakpointsLocations for this document path.
        /// </summary>
        protected override bool CanExecuteImpl(DeclarationContextData context)
        {
            if (!(context.Declaration is TypeDeclarationSyntax)) return false;

            return VisualStudioServices.DteDebugger.GetBreakpointsLocations(context.DocumentFullPath)
                                    .ToList()
                                    .Any(l => l.IsInside(context.Declaration.GetCodeRange()));
        }
        protected override void ExecuteImpl(DeclarationContextData context)
        {
            // Each breakpoint is projected to a line and column position and kept only if its file
            // path is ordinally equal to the document path and the position lies inside the
            // declaration's range.
            var breakpoints = VisualStudioServices.DteDebugger.Breakpoints.Cast<EnvDTE90a.Breakpoint3>()
                .Select(bp => new { bp, breakpointPos = new DebuggerPosition(bp.FileLine, bp.FileColumn) })
                .Where(a => a.bp.File == context.DocumentFullPath && a.breakpointPos.IsInside(context.Declaration.GetCodeRange()))
                .Select(a => a.bp);

            // The matches are copied to a list first so that Delete runs only after the DTE
            // breakpoint collection has been fully enumerated.
            foreach (var breakpoint in breakpoints.ToList())
            {
                breakpoint.Delete();
            }
        }
        #endregion
    }
}
