using System;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.UI;
using DebuggerShared.UI.AddSetterBreakpoints;
using DebuggerShared.Visualizer.Tracepoints;
using EnvDTE;
using JetBrains.Annotations;
using Microsoft.CodeAnalysis;
using SolvaVex.Infrastructure.Common;
using Process = System.Diagnostics.Process;
using SystemException = System.Exception;
using System.Security.Permissions;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;

namespace DebuggerShared.Services
{
	[PartCreationPolicy(CreationPolicy.Shared), Export]
	public class TracepointEditorWindowController : BreakpointEditorWindowControllerBase<TracepointInfo, TracepointEditorViewModel>
	{
		[ImportingConstructor]
		public TracepointEditorWindowController(TracepointsManager manager, BreakpointOnPropertyHelper helper) :
			base(manager, helper)
		{
		}

		/// <summary>
		/// Reuses the edited tracepoint's Guid and location so the manager updates that tracepoint
		/// instead of adding one. The stored additional data is kept when none is passed, and the
		/// returned info replaces the edited one, with a new revision number.
		/// </summary>
		public void UpdateCurrentlyEditedTracepoint(string msg, TracepointAdditionalData additionalData = null)
		{

			if (CurrentlyEditedBreakpoint == null)
			{
				throw new InvalidOperationException("There is no currently edited tracepoint");
			}

			var info = TracepointsManager.AddOrUpdateTracepoint(CurrentlyEditedBreakpoint.Identifier.Guid,
				CurrentlyEditedBreakpoint.Location, additionalData ?? (TracepointAdditionalData)CurrentlyEditedBreakpoint.AdditionalData, msg);
			SetCurrentlyEditedBreakpoint(info);
		}

		public void AddTextToCurrentlyEditedTracepoint(string addedText)
		{
			// Joins the current expression and the added text with one space and skips empty
			// parts. Adding "b" to "a" gives "a b", and adding "b" to an empty expression gives
			// just "b".
			var viewModel = EditorWindow.DataContext as TracepointEditorViewModel;
			var parts = new[] { viewModel.Expression, addedText };
			viewModel.Expression = string.Join(" ", parts.Where(op => !string.IsNullOrEmpty(op)));
		}

		public void AddSetterOnProperty(IPropertySymbol propertySymbol)
		{
			var location = new FunctionBreakpointLocation(Helper.ComposePropertySetterMethodName(propertySymbol), 1, 1);
			var tracepointInfo = new TracepointAdditionalData
			{
				ClassName = propertySymbol.ContainingType.Name,
				PropertyName = propertySymbol.Name,
				CanHaveObjectId = true,
				ObjectId = null,
				FullyQualifiedClassName = propertySymbol.ContainingType.ToDisplayString(SymbolDisplayFormat.CSharpErrorMessageFormat),
				BreakpointKind = BreakpointInfoKind.Trace | BreakpointInfoKind.Setter,
				BreakpointTargetType = BreakpointTargetType.OnProperty
			};
			AddTracepoint(location, tracepointInfo, CreateDefaultMessage(tracepointInfo.PropertyName), true);
		}

		private static string CreateDefaultMessage(string propertyName)
		{
			// Doubled braces produce literal braces, so for a property named Count the message is
			// "Count was set to {value} on {this}".
			return $"{propertyName} was set to {{value}} on {{this}}";
		}

		public void AddSetterTracepoint([NotNullAttribute]  DebugValue debugValue, bool useDefaultMessage = true, bool isNewlyCreated = true)
		{
			IsNewlyCreated = isNewlyCreated;
			if (debugValue == null)
			{
				throw new ArgumentNullException(nameof(debugValue));
			}
			if (!Helper.IsValidForASetterBreakpoint(debugValue))
			{
				throw new ArgumentException(
					"The specified value cannot be assigned with a setter tracepoint!", nameof(debugValue));
			}

			var location = new FunctionBreakpointLocation(Helper.GetPropertySetterMethodName(debugValue), 1, 1);
			var tracepointInfo = Helper.GetAdditionalInfoFromDebugValue<TracepointAdditionalData>(debugValue, true);
			// Marks the data as a setter tracepoint, which makes CanAddToCurrentlyEditedTracepoint
			// refuse appended text.
			tracepointInfo.BreakpointKind |= BreakpointInfoKind.Setter;
			var message = useDefaultMessage ? CreateDefaultMessage(tracepointInfo.PropertyName) : String.Empty;
			AddTracepoint(location, tracepointInfo, message, isNewlyCreated);
		}

		public void AddTracepoint([NotNull] BreakpointLocation location, [NotNull] TracepointAdditionalData additionalData, string message, bool isNewlyCreated = true)
		{
			// IsNewlyCreated is passed on to the manager. A new tracepoint uses the message as
			// given, while an existing one has the message appended to its raw message.
			IsNewlyCreated = isNewlyCreated;
			var info = TracepointsManager.AddTracepoint(location, additionalData, message, isNewlyCreated);
			OpenEditor(info.Clone(), isNewlyCreated);
		}

		public TracepointInfo GetTracepointOnLine(string filePath, int line)
		{
			return TracepointsManager.GetTracepointOnLine(filePath, line);
		}

		public TracepointInfo GetTracepointInfoOnLocation(BreakpointLocation location)
		{
			return TracepointsManager.GetBreakpointOnLocation(location);
		}

		protected override SolvaVexModelessWindow CreateEditorWindow(TracepointInfo info)
		{
			return CreateWindow<TracepointMessageEditorWindow>();
		}

		protected override bool ShouldUpdateViewedBreakpoint(TracepointInfo info)
		{
			// Only infos with the same revision number as the edited tracepoint update the view.
			// Each AddOrUpdateTracepoint call assigns a new number, so a replaced version stops
			// matching.
			return TracepointAdditionalData.IsSameRevisionNumber(info, CurrentlyEditedBreakpoint);
		}

		private TracepointsManager TracepointsManager
		{
			get
			{
				// Manager comes from the base class, and any other manager type makes this
				// property throw.
				var manager = Manager as TracepointsManager;
				if (manager == null)
				{
					throw new InvalidOperationException("Unable to retrieve the tracepoints manager!");
				}
				return manager;
			}
		}

		/// <summary>
		/// Returns false when there is no edited tracepoint or when it is a setter tracepoint.
		/// Otherwise it returns true only while the editor is open.
		/// </summary>
		public bool CanAddToCurrentlyEditedTracepoint()
		{
			if (CurrentlyEditedBreakpoint == null)
			{
				return false;
			}
			var additionalData = CurrentlyEditedBreakpoint.AdditionalData as TracepointAdditionalData;
			if (additionalData != null)
			{
				if (additionalData.BreakpointKind.HasFlag(BreakpointInfoKind.Setter))
				{
					return false;
				}
			}
			return IsEditorOpen;
		}
	}
}
