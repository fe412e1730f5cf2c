/*
 * Offers a quick action on a type declaration that puts a breakpoint at the start of every method
 * body and every property accessor body declared directly in that type. GetMethodOrPropertyBlocks
 * maps each member to its bodies. GetMethodAndPropertyBlockLocations turns the non-null bodies
 * into start positions. CanExecuteImpl and ExecuteImpl both use that same position list, so the
 * check and the action agree on which members count.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Dbg = EnvDTE.Debugger;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using SafeDebuggerShared.Services.Telemetries;
using DebuggerShared.ContextActions.DeclarationActions;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Commands.QuickActions.Declaration
{
    /// <summary>
    /// Adds breakpoints at the method and class properties start
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared), Export]
    public class AddBreakpointToEveryMethodDeclarationCommand : OzCommand<DeclarationContextData>
    {
        #region Overrides of OzCommand<DeclarationContextData>

        public override TelemetryAction GetTelemetryAction(DeclarationContextData context)
        {
            return TelemetryAction.FeatureAddBreakpointToEveryMethodInClass;
        }

        /// <summary>
        /// Enabled only when the type has at least one body and at least one body start in this
        /// file lacks a breakpoint. For example, three methods with breakpoints already on two of
        /// their starts leave the action available, while breakpoints on all three starts disable
        /// it.
        /// </summary>
        protected override bool CanExecuteImpl(DeclarationContextData context)
        {
            var classDeclarationSyntax = context.Declaration as TypeDeclarationSyntax;
            if (classDeclarationSyntax == null) return false;

            var dteBreakpoints = VisualStudioServices.DteDebugger.GetBreakpointsLocations(context.DocumentFullPath).ToList();
            var methodAndPropertyBlockLocations = GetMethodAndPropertyBlockLocations(classDeclarationSyntax).ToList();
            return !methodAndPropertyBlockLocations.IsEmpty() && !methodAndPropertyBlockLocations.All(dteBreakpoints.Contains);
        }

        protected override void ExecuteImpl(DeclarationContextData context)
        {
            // The cast assumes a type declaration, as CanExecuteImpl requires; any other
            // declaration throws InvalidCastException here.
            var breakPointLocations = GetMethodAndPropertyBlockLocations((TypeDeclarationSyntax)context.Declaration);
            foreach (var breakPointLocation in breakPointLocations)
            {
                // Positions reporting IsEmpty are skipped rather than passed to the debugger.
                if (!breakPointLocation.IsEmpty)
                {                    
                    VisualStudioServices.DteDebugger.CreateBreakpointOverrideExisting(context.DocumentFullPath, breakPointLocation.Line, breakPointLocation.Column);
                }
            }
        }

        /// <summary>
        /// Yields the body of any method-like member (method, constructor, destructor, operator)
        /// and each accessor body of a property that has an accessor list. Bodies are null for
        /// abstract or expression-bodied members and for auto-accessors, and the caller drops those
        /// with WhereNotNull. Indexers, events and expression-bodied properties yield nothing.
        /// </summary>
        private static IEnumerable<SyntaxNode> GetMethodOrPropertyBlocks(MemberDeclarationSyntax d)
        {
            if (d is BaseMethodDeclarationSyntax pm) yield return pm.Body;
            if (d is PropertyDeclarationSyntax pd && pd.AccessorList != null)
                foreach (var accessorDeclarationSyntax in pd.AccessorList.Accessors)
                    yield return accessorDeclarationSyntax.Body;
        }

        /// <summary>
        /// ChildNodes covers only direct members, so members of nested types get no breakpoints; a
        /// nested type declaration itself produces no blocks.
        /// </summary>
        private static IEnumerable<DebuggerPosition> GetMethodAndPropertyBlockLocations(TypeDeclarationSyntax d) =>
            d.ChildNodes()
             .OfType<MemberDeclarationSyntax>()
             .SelectMany(GetMethodOrPropertyBlocks).WhereNotNull()
             .Select(n => n.GetStartLocation());
        #endregion
    }
}
