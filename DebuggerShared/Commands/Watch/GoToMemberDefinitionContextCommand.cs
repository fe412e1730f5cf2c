/*
 * Navigates from a debugger value to the source declaration of the property it represents.
 * CanExecuteImpl resolves the value to a Roslyn property symbol through SymbolFinder and allows
 * the command only for ordinary members not named as collection indexes whose property has at
 * least one source location. ExecuteImpl does not reuse that symbol: it passes the display name of
 * the parent's determining type and the member's display name to the navigation engine.
 */
using Microsoft.CodeAnalysis.Shared.Extensions;
using System;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Commands.Context;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Helpers;
using DebuggerShared.Package;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using Microsoft.CodeAnalysis;
using ProfilingServerShared;
using SafeDebuggerShared.Services.Telemetries;

namespace DebuggerShared.Commands.Watch
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class GoToMemberDefinitionContextCommand : ContextCommand
    {
        private readonly INavigationEngine _navigationEngine;
        private readonly SymbolFinder _symbolFinder;

        [ImportingConstructor]
        public GoToMemberDefinitionContextCommand(INavigationEngine navigationEngine, SymbolFinder symbolFinder)
        {
            try
            {
                _navigationEngine = navigationEngine;
                _symbolFinder = symbolFinder;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        protected override bool CanExecuteImpl(ExpressionTextAndValue etv)
        {
            // A null value casts to null and disables the command; special nodes and rows named
            // like collection indexes are rejected before any symbol lookup.
            var debugValue = (DebugValue) etv.Value;
            if (debugValue == null)
                return false;
            if (debugValue.MemberType != SpecialNodeType.NotSpecial)
                return false;
            if (DebuggerNameAndValueStringParser.IsCollectionIndex(debugValue.DisplayName))
                return false;

            var property = GetProperty(debugValue);
            if (property == null)
            {
                return false;
            }

            // Requiring a location outside metadata means a property declared only in referenced
            // assemblies is not offered.
            return property.Locations.Any(l => !l.IsInMetadata);
        }

        private IPropertySymbol GetProperty(DebugValue debugValue)
        {
            return _symbolFinder.FindSymbolByDataValue(debugValue) as IPropertySymbol;
        }

        protected override void ExecuteImpl(ExpressionTextAndValue etv)
        {
            GoToMemberDefinition(etv);
        }

        private void GoToMemberDefinition(ExpressionTextAndValue etv)
        {
            DebugValue debugValue = (DebugValue) etv.Value;
            // The parent's determining type, formatted in the VS class library display style,
            // together with the member's display name identify the target for the navigation
            // engine.
            string type = debugValue.Parent.GetDeterminingType().ToDisplayStringInVSClassLibraryFormat();
            _navigationEngine.GoToMemberDefinition(type, debugValue.DisplayName);
        }

        public override TelemetryAction GetTelemetryAction(ExpressionTextAndValue context)
        {
            return TelemetryAction.FeatureGoToDefinition;
        }
    }


}
