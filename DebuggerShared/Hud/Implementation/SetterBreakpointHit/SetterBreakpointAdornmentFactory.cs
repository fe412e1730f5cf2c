/*
 * Builds the interline annotation shown when a setter breakpoint is hit. CreateView returns a new
 * SetterBreakpointHitNotificationView, and CreateViewModel fills the resolved view model from
 * SetterBreakpointHitHandler, which reports the data of the last-hit setter breakpoint.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Hud.Implementation.Identifier;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using static DebuggerShared.Package.VisualizerShared;

namespace DebuggerShared.Hud.Implementation.SetterBreakpointHit
{
    [Export]
    internal class SetterBreakpointAdornmentFactory : InterlineAnnotationAdornmentFactory
    {
        private readonly SetterBreakpointHitHandler _setterBreakpointHitHandler;

        [ImportingConstructor]
        public SetterBreakpointAdornmentFactory(SetterBreakpointHitHandler setterBreakpointHitHandler)
        {
            try
            {
                _setterBreakpointHitHandler = setterBreakpointHitHandler;
            }
            catch (System.Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        protected override System.Windows.FrameworkElement CreateView()
        {
            return new SetterBreakpointHitNotificationView();
        }

        protected override ObservableObject CreateViewModel(VisualizationTarget visualizationTarget)
        {
            var viewModel = GetViewModel();
            // The view model export is shared, so the deleted flag left from an earlier hit is
            // cleared before it is shown again.
            viewModel.IsDeleted = false;

            // PropertyName is read from the additional data of the breakpoint hit last, which the
            // handler returns only for setter breakpoints.
            viewModel.PropertyName =
                _setterBreakpointHitHandler.GetSetterBreakpointJustHitAdditionalData().PropertyName;
            return viewModel;
        }

        private static SetterBreakpointHitNotificationViewModel GetViewModel()
        {
            return ViewModelLocator.ResolveViewModel<SetterBreakpointHitNotificationViewModel>();
        }
    }
}
