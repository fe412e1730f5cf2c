/*
 * Offers a quick action on a property declaration that has a setter, asking the tracepoint
 * controller to trace every assignment to it. ExecuteImpl gets a semantic model from the injected
 * IRoslynServices and resolves the declaration to its symbol. It hands that symbol to
 * TracepointEditorWindowController.AddSetterOnProperty, so the controller receives a symbol rather
 * than a text position.
 */
using System;
using System.ComponentModel.Composition;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SolvaVex.Infrastructure.Common.Extensions;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using SafeDebuggerShared.Services.Telemetries;
using DebuggerShared.ContextActions.DeclarationActions;

namespace DebuggerShared.Commands.QuickActions.Declaration
{
    /// <summary>
    /// Creates a tracepoint for the property setter
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared), Export]
    public class CreateTracepointOnPropertySetDeclarationCommand : OzCommand<DeclarationContextData>
    {
        private readonly TracepointEditorWindowController _controller;
        /// <summary>
        /// Set only in the constructor; ExecuteImpl needs it to obtain a semantic model for the
        /// declaration's syntax tree.
        /// </summary>
        private SolvaVex.Infrastructure.Common.IRoslynServices _roslynServices;
        [ImportingConstructor]
        public CreateTracepointOnPropertySetDeclarationCommand(
            TracepointEditorWindowController controller,
            SolvaVex.Infrastructure.Common.IRoslynServices roslynServices)
        {
            // Exceptions here are logged without the error UI so MEF composition of this part is
            // not aborted; the fields may then stay unset.
            try
            {
                _controller = controller;
                _roslynServices = roslynServices;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        #region Overrides of OzCommand<DeclarationContextData>

        public override TelemetryAction GetTelemetryAction(DeclarationContextData context)
        {
            return TelemetryAction.FeatureCreateTracepointOnPropertySet;
        }

        protected override bool CanExecuteImpl(DeclarationContextData context)
        {
            var property = context.Declaration as PropertyDeclarationSyntax;
            // Indexers, other declarations and properties for which HasSetter is false are
            // rejected.
            return property != null && property.HasSetter();
        }

        protected override void ExecuteImpl(DeclarationContextData context)
        {
            var propertyDeclaration = (PropertyDeclarationSyntax)context.Declaration;
            // The semantic model is requested for the tree the declaration belongs to, as Roslyn
            // requires when asking for a node's declared symbol.
            var symbol = _roslynServices.GetSemanticModel(propertyDeclaration.SyntaxTree).GetDeclaredSymbol(propertyDeclaration);
            _controller.AddSetterOnProperty(symbol);
        }
        #endregion      
    }
}
