/*
 * Navigates from a debugger value to the definition of its declared type. CanExecuteImpl accepts
 * only a DebugValue whose declared type resolves to a Roslyn INamedTypeSymbol. ExecuteImpl hands
 * the value's DeclaredTypeReference to INavigationEngine.GoToClassDefinition.
 */
using System;
using System.ComponentModel.Composition;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Package;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using Microsoft.CodeAnalysis;
using SafeDebuggerShared.Services.Telemetries;

namespace DebuggerShared.Commands.Context {
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	public class GoToTypeContextCommand : ContextCommand
	{
		private readonly INavigationEngine _navigationEngine;

		[ImportingConstructor]
		public GoToTypeContextCommand(INavigationEngine navigationEngine)
		{
			try {
				_navigationEngine = navigationEngine;
			}
			catch (Exception e) {
				ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
			}

		}
		public override TelemetryAction GetTelemetryAction(ExpressionTextAndValue context)
		{
			return TelemetryAction.FeatureGoToType;
		}

		/// <summary>
		/// Roslyn represents arrays, pointers and type parameters with other symbol kinds, so those
		/// values, and values with no resolvable declared type, make this false.
		/// </summary>
		protected override bool CanExecuteImpl(ExpressionTextAndValue context)
		{
			return context != null && context.Value is DebugValue && context.Value.GetDeclaredType() is INamedTypeSymbol;
		}

		protected override void ExecuteImpl(ExpressionTextAndValue context)
		{
			// Unlike CanExecuteImpl, this performs no null or type checks of its own before using
			// context.Value.
			_navigationEngine.GoToClassDefinition(context.Value.DeclaredTypeReference);
		}
	}
}
