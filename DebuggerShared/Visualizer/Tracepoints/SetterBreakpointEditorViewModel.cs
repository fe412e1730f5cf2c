/*
 * Shared MEF view model for the property-setter breakpoint editor, following whichever breakpoint
 * the window controller is currently editing. UpdateViewedBreakpoint loads a breakpoint's setter
 * data into the form. Confirming writes the form back into that same additional data object and
 * hands it to the controller. Cancelling deletes a breakpoint the controller marks as newly
 * created. For evaluation, the user's condition is rewritten into a simulated setter expression
 * built from the edited breakpoint's setter data.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using DebuggerShared.Extension_Methods.DotNet_Extensions;
using DebuggerShared.Package;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.UI;
using DebuggerShared.UI.AddSetterBreakpoints;
using DebuggerShared.Visualizer.Tracepoints;
using JetBrains.Annotations;
using SafeDebuggerShared.Services;
using SafeDebuggerShared.Services.Telemetries;

namespace DebuggerShared.Visualizer.TracePoints
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SetterBreakpointEditorViewModel : SetterConditionalViewModel
    {
        private readonly SetterBreakpointWindowController _windowController;

        [ImportingConstructor]
        public SetterBreakpointEditorViewModel(SetterBreakpointWindowController windowController,
            BreakpointOnPropertyHelper helper, BreakpointLocator breakpointLocator, INavigationEngine navigationEngine)
            : base(helper, breakpointLocator, navigationEngine)
        {
            try
            {
                _windowController = windowController;
                // Subscribing here ties the editor to the controller for the lifetime of this
                // shared instance.
                _windowController.CurrentlyEditedBreakpointChanged += OnCurrentlyEditedBreakpointChanged;

                ConditionCheckBoxVisibility = Visibility.Visible;
                IsConditionEnabled = true;
                SelectedTargetType = BreakpointTargetType.AnyInstance;
                Sentence =
                    "Use the 'value' keyword to refer to the value being set on the property, and\nthe 'this' keyword to refer to the object that contains the property.";
            }
            catch (Exception exception)
            {
                // Exceptions are logged without showing error UI rather than thrown out of MEF
                // composition.
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", exception);
            }
        }

        public bool CanShowIntelliSense => VisualizerShared.DebugController.CanEvaluateExpressionsNow();

        public override BreakpointInfoBase CurrentlyEditedBreakpoint => _windowController.CurrentlyEditedBreakpoint;

        protected override void UpdateBreakpointAndClose()
        {
            CompositeTelemetryService.Instance.TrackAction(TelemetryAction.FeatureApprovedBreakpoint);
            var breakpointInfo = _windowController.CurrentlyEditedBreakpoint;
            var currentAdditionalData = breakpointInfo.AdditionalData as SetterBreakpointAdditionalData;
            // The update is skipped when ConfirmCreatingSetterBreakpointIfNonUserCode returns
            // false, but the editor closes either way.
            if (ConfirmCreatingSetterBreakpointIfNonUserCode(breakpointInfo, currentAdditionalData.ClassName))
                UpdateBreakpoint(currentAdditionalData);
            OnClosed(true);
        }

        protected override string AugmentConditionForEvaluation(string condition)
        {
            // With no breakpoint being edited there is nothing to simulate, so null is returned;
            // otherwise the condition is rewritten using the edited breakpoint's setter data.
            return _windowController.CurrentlyEditedBreakpoint == null
                ? null
                : SetterExperessionCalculator.CalculateSimulatedSetterExpression(condition, (SetterBreakpointAdditionalData)_windowController.CurrentlyEditedBreakpoint.AdditionalData);
        }

        protected override void OnCancel()
        {
            // A breakpoint created just to open this editor is removed on cancel, so an abandoned
            // creation leaves nothing behind.
            if (_windowController.IsNewlyCreated) _windowController.DeleteBreakpoint(_windowController.CurrentlyEditedBreakpoint);
            base.OnCancel();
        }

        private void UpdateBreakpoint([NotNull] SetterBreakpointAdditionalData additionalData)
        {
            // Only the specific-instance target is flagged for removal on entering design mode;
            // AnyInstance and other targets persist.
            additionalData.RemoveOnEnterDesignMode = SelectedTargetType == BreakpointTargetType.SpecificInstance;
            additionalData.IsConditionEnabled = IsConditionEnabled;
            additionalData.UserDefinedCondition = Condition;
            additionalData.BreakpointTargetType = SelectedTargetType;
            _windowController.UpdateCurrentlyEditedBreakpoint(additionalData);
        }

        public override void UpdateViewedBreakpoint([NotNull] BreakpointInfo info)
        {
            var setterBreakpointAdditionalData = info.AdditionalData as SetterBreakpointAdditionalData;
            // Setter-specific fields are filled only for setter data;
            // for anything else only the condition below is copied.
            IsASetterBreakpoint = setterBreakpointAdditionalData != null;
            if (IsASetterBreakpoint)
            {
                IsSpecificInstanceSelectionEnabled = setterBreakpointAdditionalData.CanHaveObjectId;
                // A stored Unknown target is shown as AnyInstance, so the form never presents
                // Unknown.
                SelectedTargetType = setterBreakpointAdditionalData.BreakpointTargetType == BreakpointTargetType.Unknown
                    ? BreakpointTargetType.AnyInstance
                    : setterBreakpointAdditionalData.BreakpointTargetType;
                ClassName = setterBreakpointAdditionalData.ClassName;
                PropertyName = setterBreakpointAdditionalData.PropertyName;
                // The checkbox follows whether a non-blank condition is stored, replacing the
                // constructor's default of true.
                IsConditionEnabled = !string.IsNullOrWhiteSpace(setterBreakpointAdditionalData.UserDefinedCondition);
            }
            Condition = info.AdditionalData.UserDefinedCondition;
            // Explicit notifications refresh the bindings of these three properties after loading.
            RaisePropertyChanged(GetString.Of(() => IsSpecificInstanceSelectionEnabled));
            RaisePropertyChanged(GetString.Of(() => IsConditionEnabled));
            RaisePropertyChanged(GetString.Of(() => Condition));
        }
    }
}
