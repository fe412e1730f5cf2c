/*
 * MEF-shared view model for the conditional breakpoint editor window. It reads the breakpoint
 * under edit from ConditionalBreakpointEditorWindowController and fills Condition from it. On
 * approval it writes the condition settings back through the controller, then closes. Cancelling
 * deletes the breakpoint first when the controller marks it as newly created.
 */
using System;
using System.ComponentModel.Composition;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using System.Windows;
using static DebuggerShared.Package.VisualizerShared;

namespace DebuggerShared.UI.AddSetterBreakpoints
{

    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class ConditionalBreakpointEditorViewModel : SetterConditionalViewModel
    {

        private readonly ConditionalBreakpointEditorWindowController _controller;

        /// <summary>
        /// Any exception in this body is logged and swallowed, so MEF still receives an instance,
        /// possibly without the controller subscription.
        /// </summary>
        [ImportingConstructor]
        public ConditionalBreakpointEditorViewModel(
           ConditionalBreakpointEditorWindowController controller,
           BreakpointOnPropertyHelper helper,
           BreakpointLocator breakpointLocator, DebuggerShared.Package.INavigationEngine navigationEngine)
           : base(helper,breakpointLocator,navigationEngine)
        {
            try {
                _controller = controller;
                _controller.CurrentlyEditedBreakpointChanged += OnCurrentlyEditedBreakpointChanged;
                // The condition is always on and its checkbox is hidden, so this editor only edits
                // condition text.
                IsConditionEnabled = true;
                ConditionCheckBoxVisibility = Visibility.Collapsed;

                Sentence = "Enter a condition. The breakpoint will only be hit if the condition is true.";
            }catch (Exception ex) {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor",ex);
            }

        }

        /// <summary>
        /// Follows DebugController.CanEvaluateExpressionsNow at the moment the property is read.
        /// </summary>
        public bool CanShowIntelliSense
        {
            get
            {
                return DebugController.CanEvaluateExpressionsNow();
            }
        }


        /// <summary>
        /// Null whenever the editor window is closed, because the controller hides its breakpoint
        /// then.
        /// </summary>
        public override BreakpointInfoBase CurrentlyEditedBreakpoint
        {
            get { return _controller.CurrentlyEditedBreakpoint; }
        }

  

        /// <summary>
        /// Modifies the current breakpoint's AdditionalData object in place, then has the
        /// controller re-register it under the same Guid and location. Example: Condition "i &gt;
        /// 10" with DesignTime selected stores UserDefinedCondition "i &gt; 10" and
        /// RemoveOnEnterDesignMode true.
        /// </summary>
        protected override void UpdateBreakpointAndClose()
        {
            SafeDebuggerShared.Services.Telemetries.CompositeTelemetryService.Instance.TrackAction(SafeDebuggerShared.Services.Telemetries.TelemetryAction.FeatureApprovedBreakpoint);

            BreakpointInfoAdditionalDataBase additionalData = _controller.CurrentlyEditedBreakpoint.AdditionalData;


            additionalData.RemoveOnEnterDesignMode = SelectedTargetType == BreakpointTargetType.DesignTime;

            additionalData.IsConditionEnabled = IsConditionEnabled;
            additionalData.UserDefinedCondition = Condition;

            _controller.UpdateCurrentlyEditedBreakpoint(additionalData);
            OnClosed(true);
        }

        /// <summary>
        /// A breakpoint that was added only to open this editor is removed before the base cancel
        /// logic runs.
        /// </summary>
        protected override void OnCancel()
        {
            if (_controller.IsNewlyCreated)
            {
                _controller.DeleteBreakpoint(_controller.CurrentlyEditedBreakpoint);
            }

            base.OnCancel();
        }

        public override void UpdateViewedBreakpoint(BreakpointInfo info)
        {
            ConditionalBreakpointAdditionalData additionalData = info.AdditionalData as ConditionalBreakpointAdditionalData;

            IsASetterBreakpoint = false;

            if (IsASetterBreakpoint)
            {
                IsConditionEnabled = !string.IsNullOrWhiteSpace(additionalData.UserDefinedCondition);
            }

            // Condition is copied from the breakpoint's AdditionalData, and the two notifications
            // refresh the bindings of both properties.
            Condition = info.AdditionalData.UserDefinedCondition;

            RaisePropertyChanged(Extension_Methods.DotNet_Extensions.GetString.Of(() => IsConditionEnabled));
            RaisePropertyChanged(Extension_Methods.DotNet_Extensions.GetString.Of(() => Condition));
        }



    }
}
