/*
 * Offers a quick action on a method-like declaration that creates a tracepoint at the start of its
 * body. ExecuteImpl takes the body's start position and builds an entry message from the
 * declaration's name and parameter list. It then hands both to the injected
 * TracepointEditorWindowController.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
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
    /// Creates a tracepoint at the method entry
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared), Export]
    public class CreateTracepointOnMethodEntryDeclarationCommand : OzCommand<DeclarationContextData>
    {
        private readonly TracepointEditorWindowController _controller;

        /// <summary>
        /// Any exception during construction is logged without showing the error UI instead of
        /// escaping MEF composition, which can leave _controller unset.
        /// </summary>
        [ImportingConstructor]
        public CreateTracepointOnMethodEntryDeclarationCommand(TracepointEditorWindowController controller)
        {
            try
            {
                _controller = controller;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        #region Overrides of OzCommand<DeclarationContextData>

        public override TelemetryAction GetTelemetryAction(DeclarationContextData context)
        {
            return TelemetryAction.FeatureCreateTracepointOnMethodEntry;
        }

        protected override bool CanExecuteImpl(DeclarationContextData context)
        {
            // Accepts methods, constructors, destructors and operators alike, since all derive
            // from BaseMethodDeclarationSyntax.
            return context.Declaration is BaseMethodDeclarationSyntax;
        }

        protected override void ExecuteImpl(DeclarationContextData context)
        {
            // The position is the start of the body block associated with the declaration, not of
            // its signature.
            var entryLocation = context.Declaration.GetAssociatedBlock().GetStartLocation();
            _controller.AddTracepoint(
                new FileBreakpointLocation(context.DocumentFullPath, entryLocation.Line, entryLocation.Column),
                new TracepointAdditionalData(),
                FormatOnEntryMessage(context),
                true);
        }
        #endregion

        private string FormatOnEntryMessage(DeclarationContextData context)
        {
            // Constructors get "'s constructor" appended to the name; for example, a parameterless
            // constructor of Widget yields "Entered Widget's constructor". Other members use the
            // name as is.
            var methodName = context.Declaration.IsKind(SyntaxKind.ConstructorDeclaration)
                ? context.Name + "'s constructor"
                : context.Name;
            return string.Format("Entered {0}{1}", methodName, FormatParameters(context));
        }

        private string FormatParameters(DeclarationContextData context)
        {
            var method = (BaseMethodDeclarationSyntax)context.Declaration;
            // With no parameters the suffix is empty. Otherwise it is ": (" plus the formatted
            // parameters joined by ", " plus ")", so Foo(int a, string b) gives "Entered Foo: (a =
            // {a}, b = {b})".
            if (method.ParameterList.Parameters.Any())
            {
                return string.Format(": ({0})", method.ParameterList.Parameters.Select(FormatParameterValue).ToDelimitedString(", "));
            }
            return string.Empty;
        }

        /// <summary>
        /// Writes the parameter name once as a label and once inside braces, e.g. "count =
        /// {count}". The brace form matches the expression placeholders of Visual Studio tracepoint
        /// messages.
        /// </summary>
        private static string FormatParameterValue(ParameterSyntax p)
        {
            return p.Identifier.Text + " = {" + p.Identifier.Text + "}";
        }
    }
}
