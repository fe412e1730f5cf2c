/*
 * Decides whether an expression typed into the tracepoint editor would bind at the tracepoint's
 * source position. When the editor opens, the semantic model for the tracepoint's file is loaded
 * and a position is computed from its syntax tree. When the editor closes, both are cleared, so
 * checks made while no editor is open return false. It relies on the editor controller's opening
 * and closing events, subscribed in the constructor and removed in Dispose.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Roslyn;
using DebuggerShared.UI.AddSetterBreakpoints;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.Tracepoints;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Shared.Extensions;
using SolvaVex.Infrastructure.Common;
using static DebuggerShared.Services.ErrorNotification.ErrorNotificationLogger;

namespace DebuggerShared.Services
{
	[PartCreationPolicy(CreationPolicy.Shared), Export]
	public class TracepointLexicalScopeAnalyzer : ITracepointLexicalScopeAnalyzer, global::System.IDisposable
	{
		private readonly TracepointEditorWindowController _windowController;
		private readonly IRoslynServices _roslynServices;
		private SemanticModel _semanticModel;
		private int _position;

		[ImportingConstructor]
		public TracepointLexicalScopeAnalyzer(TracepointEditorWindowController windowController,
			IRoslynServices roslynServices)
		{
			// A failure here is only logged, without UI, so the object can exist without its event
			// subscriptions.
			try
			{
				_windowController = windowController;
				_roslynServices = roslynServices;
				SubscribeToEvents();
			}
			catch (global::System.Exception e)
			{
				LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
			}
		}

		public static bool IsExpressionInScope(SemanticModel semanticModel, int position, string expression)
		{
			if (semanticModel == null)
			{
				return false;
			}

			// Binds the text speculatively as an expression at position. It counts as in scope
			// only when a type comes back that is not an error type, so an unknown name yields
			// false.
			var syntaxNode = SyntaxFactory.ParseExpression(expression);

			var typeInfo = semanticModel.GetSpeculativeTypeInfo(position, syntaxNode,
				SpeculativeBindingOption.BindAsExpression);

			return typeInfo.Type != null && !typeInfo.Type.IsErrorType();
		}
		public bool IsExpressionInScope(string expressionText)
		{
			return IsExpressionInScope (_semanticModel, _position, expressionText);
		}

		public void Dispose()
		{
			_windowController.EditorOpening -= OnWindowOpening;
			_windowController.EditorClosed -= OnWindowClosing;
		}

		private void SubscribeToEvents()
		{
			_windowController.EditorOpening += OnWindowOpening;
			_windowController.EditorClosed += OnWindowClosing;
		}

		private void OnWindowOpening(object sender, BreakpointEditorOpeningEventArgs<TracepointInfo> e)
		{
			var location = e.Info.ActualLocation;
			if (location == null)
			{
				// With no actual location there is no file to load, and the fields keep their
				// current values.
				return;
			}
			_semanticModel = _roslynServices.GetSemanticModel(location.FilePath);
			var tree = _roslynServices.ParseCodeFromFile(location.FilePath);
			_position = ParseDataBuilder.AugmentPositionOfClosedCurlyBrace(tree.GetPosition(location.Location), tree);
		}

		private void OnWindowClosing(object sender, BreakpointEditorChangedEventArgs<TracepointInfo> e)
		{
			// Clearing the model makes the instance overload return false until the next opening.
			_semanticModel = null;
			_position = 0;
		}

		
	}
}
