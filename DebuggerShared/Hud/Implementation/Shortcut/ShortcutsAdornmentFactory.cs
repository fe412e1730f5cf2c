/*
 * Makes the floating shortcuts adornment through MEF: the base factory supplies a ShortcutView
 * bound to a ShortcutsViewModel, and every tag is made draggable so the user can move it and it
 * stays where it was dropped.
 */
using System.ComponentModel.Composition;
using System.Windows;
using DebuggerShared.Hud.Floating;
using static DebuggerShared.Package.VisualizerShared;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;

namespace DebuggerShared.Hud.Implementation.Shortcut
{
    [Export]
    internal class ShortcutsAdornmentFactory : FloatingAdornmentFactory
    {
        private readonly ShortcutsHandler _handler;

        [ImportingConstructor]
        public ShortcutsAdornmentFactory(ShortcutsHandler handler)
        {
            try
            {
                _handler = handler;
            }
            catch (System.Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        public override FloatingAdornmentTag Create(double offset, VisualizationTarget target, FloatingPositioning floatingPositioning)
        {
            var tag = base.Create(offset, target, floatingPositioning);
            // Making the tag draggable also sets DoNotReposition, so later layout passes keep the
            // user's X.
            tag.AllowMouseDragRepositioning = true;
            return tag;
        }


        protected override FrameworkElement CreateView()
        {
            return new ShortcutView();
        }

        protected override ObservableObject CreateViewModel(VisualizationTarget visualizationTarget)
        {
            // The target is not used; each call resolves the view model and refreshes its
            // shortcuts from the handler's current Reason.
            return GetViewModel();
        }

        private ShortcutsViewModel GetViewModel()
        {
            var vm = ViewModelLocator.ResolveViewModel<ShortcutsViewModel>();
            vm.UpdatePresentedShortcuts(_handler.Reason);
            return vm;
        }
    }
}
