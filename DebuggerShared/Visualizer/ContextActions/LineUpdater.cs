/*
 * Draws a guide line between an open breakpoint or tracepoint editor window and the editor margin
 * item on the line where that breakpoint sits. Each updater subscribes to its controller's
 * EditorChanged and EditorClosed events and remembers the breakpoint being edited. It then finds
 * that breakpoint's file among the open documents and asks the margin item finder for the view
 * model of its line. A change, or a call to the public refresh method, recomputes the connector's
 * end point from window and margin coordinates. A close resets and hides the line, and
 * ShouldShowLine lets margin items ask whether they hold the edited line.
 */
using System;
using System.ComponentModel.Composition;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Extension_Methods.IVsTextViewEx;
using DebuggerShared.Helpers;
using DebuggerShared.QuickActions;
using DebuggerShared.Services;
using DebuggerShared.UI;
using DebuggerShared.UI.AddSetterBreakpoints;
using DebuggerShared.Visualizer.TracePoints;
using DebuggerShared.Visualizer.Tracepoints;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;

namespace DebuggerShared.Visualizer.ContextActions
{
    /// <summary>
    /// Generic over the breakpoint info and editor view model types so that one implementation
    /// serves each editor controller; Dispose detaches the two handlers added in the constructor.
    /// </summary>
    public abstract class LineUpdater<TBreakpointInfo, TViewModel> : IDisposable, ILineUpdater
            where TBreakpointInfo : BreakpointInfoBase
            where TViewModel : BreakpointViewModelBase<TBreakpointInfo>
    {
        private readonly BreakpointEditorWindowControllerBase<TBreakpointInfo, TViewModel> _controller;
        /// <summary>
        /// Set by every EditorChanged and EditorClosed event, so after a close it still holds the
        /// last edited breakpoint; readers check the controller's IsEditorOpen before relying on
        /// it.
        /// </summary>
        private TBreakpointInfo _currentlyEdited;
        private readonly IMarginItemFinder _marginItemFinder;

        protected LineUpdater(IMarginItemFinder marginItemFinder, BreakpointEditorWindowControllerBase<TBreakpointInfo, TViewModel> controller)
        {
            _marginItemFinder = marginItemFinder;
            _controller = controller;
            // These subscriptions keep this instance attached to the controller until Dispose
            // removes both handlers.
            _controller.EditorChanged += OnEditorChanged;
            _controller.EditorClosed += OnEditorClosed;
        }

        private void OnEditorChanged(object sender, BreakpointEditorChangedEventArgs<TBreakpointInfo> e)
        {
            _currentlyEdited = e.Info;

            if (_currentlyEdited.ActualLocation == null)
            {
                return;
            }

            // Only documents that are already open are considered; a breakpoint in a closed file
            // leaves the guide line as it was.
            var textView = _currentlyEdited.ActualLocation.FilePath.FromOpenDocumentByFullFilePath();

            if (textView == null)
            {
                return;
            }

            // The WPF view is fetched only for its ZoomLevel, which is passed along so the
            // coordinates can be corrected for editor zoom.
            var wpfTextView = VisualStudioServices.VsEditorAdaptersFactoryService.GetWpfTextView(textView);

            if (wpfTextView == null)
            {
                return;
            }

            // Looks up the margin item view model on the breakpoint's line; null means there is no
            // margin item to connect to.
            var marginItemViewModel = _marginItemFinder.GetMarginItemViewModel(textView, _currentlyEdited.ActualLocation.Location.Line);

            if (marginItemViewModel != null && e.Info != null)
            {
                // Here the window's left, top and height come from the event args, whereas
                // UpdateTracepointWindowGuideLine takes them from the controller's current window
                // rect.
                UpdateTracepointLinePosition(marginItemViewModel, e.Left, e.Top, e.Height, wpfTextView.ZoomLevel);
            }
        }

        private void OnEditorClosed(object sender, BreakpointEditorChangedEventArgs<TBreakpointInfo> e)
        {
            _currentlyEdited = e.Info;

            if (_currentlyEdited.ActualLocation == null)
            {
                return;
            }

            var textView = _currentlyEdited.ActualLocation.FilePath.FromOpenDocumentByFullFilePath();

            if (textView == null)
            {
                return;
            }
            
            var marginItemViewModel = _marginItemFinder.GetMarginItemViewModel(textView, _currentlyEdited.ActualLocation.Location.Line);

            if (marginItemViewModel == null)
            {
                return;
            }
            // Zeroing the end point and hiding the connector removes the guide line once the
            // editor closes; no WPF view or zoom is needed for this.
            marginItemViewModel.LineConnectorViewModel.LineEndX = 0;
            marginItemViewModel.LineConnectorViewModel.LineEndY = 0;
            marginItemViewModel.LineConnectorViewModel.IsVisible = false;
        }

        /// <summary>
        /// Computes the connector end as the editor window's offset from the margin item, in WPF
        /// units corrected for zoom.
        /// </summary>
        private static void UpdateTracepointLinePosition(ContextActionsViewModel vm, double windowLeft, double windowTop, double windowHeight, double zoomLevel)
        {
            double interactionObjectX = vm.MarginItemScreenCoordinates.X,
                interactionObjectY = vm.MarginItemScreenCoordinates.Y;

            // If either screen coordinate is within 0.1 of zero, the end point keeps its previous
            // value, but the line is still made visible below.
            if (Math.Abs(interactionObjectX) > 0.1)
            {
                if (Math.Abs(interactionObjectY) > 0.1)
                {
                    var lineEnd = DebuggerShared.Helpers.WpfUtils.ConvertFromPhysicalToWpfCoordinate(vm.MarginItemScreenCoordinates);

                    // Subtracting the margin item position makes the end relative to the margin
                    // item, so a window 200 units to its right gives LineEndX 200 before the zoom
                    // correction.
                    vm.LineConnectorViewModel.LineEndX = windowLeft - lineEnd.X;
                    vm.LineConnectorViewModel.LineEndY = windowTop - lineEnd.Y;

                    //Take into account zooming of screen
                    vm.LineConnectorViewModel.LineEndX = IVsTextViewVirtualExtension.CalculateOriginalValueBeforeZooming(zoomLevel, vm.LineConnectorViewModel.LineEndX);
                    vm.LineConnectorViewModel.LineEndY = IVsTextViewVirtualExtension.CalculateOriginalValueBeforeZooming(zoomLevel, vm.LineConnectorViewModel.LineEndY);

                    //If window is up top, take height into consideration because line revesra direction
                    if (vm.LineConnectorViewModel.LineEndY < 0)
                    {
                        // The end moves only when even the window's bottom edge, less 10, lies
                        // above the margin item: LineEndY -300 with height 150 gives -300 + 150 -
                        // 10 = -160, so the end shifts 5 right and down to 5 above the
                        // zoom-corrected window bottom.
                        if ((vm.LineConnectorViewModel.LineEndY + windowHeight - 10) < 0)
                        {
                            var modifiedWindowHeight = IVsTextViewVirtualExtension.CalculateOriginalValueBeforeZooming(zoomLevel, windowHeight);
                            vm.LineConnectorViewModel.LineEndX += 5;
                            vm.LineConnectorViewModel.LineEndY += modifiedWindowHeight - 5;
                        }
                    }
                }
            }
            // Visibility is set on every call, including when the coordinate block above was
            // skipped.
            vm.LineConnectorViewModel.IsVisible = true;
        }

        /// <summary>
        /// Recomputes the guide line from the controller's current window rect; it does nothing
        /// unless an editor is open and the edited breakpoint has an actual location.
        /// </summary>
        public void UpdateTracepointWindowGuideLine()
        {
            if (_controller.IsEditorOpen && _currentlyEdited.ActualLocation != null)
            {
                var textView = _currentlyEdited.ActualLocation.FilePath.FromOpenDocumentByFullFilePath();

                if (textView == null)
                {
                    return;
                }

                var wpfTextView = VisualStudioServices.VsEditorAdaptersFactoryService.GetWpfTextView(textView);

                if (wpfTextView == null)
                {
                    return;
                }

                var marginItemViewModel = _marginItemFinder.GetMarginItemViewModel(textView, _currentlyEdited.ActualLocation.Location.Line);

                if (marginItemViewModel == null)
                {
                    return;
                }
                var rect = _controller.GetWindowRect();

                UpdateTracepointLinePosition(marginItemViewModel, rect.X, rect.Y, rect.Height, wpfTextView.ZoomLevel);
            }
        }

        public void Dispose()
        {
            _controller.EditorChanged -= OnEditorChanged;
            _controller.EditorClosed -= OnEditorClosed;
        }

        /// <summary>
        /// True only while an editor is open and the margin item matches both the file name and the
        /// line number of the edited breakpoint's actual location; a null margin item gives false.
        /// </summary>
        public bool ShouldShowLine(MarginItem marginItem)
        {
            if (marginItem == null)
            {
                return false;
            }
            if (_controller.IsEditorOpen && _currentlyEdited != null && _currentlyEdited.ActualLocation != null && _currentlyEdited.ActualLocation.FilePath.IsSameFileName(marginItem.DocumentFullPath))
            {
                if (_currentlyEdited.ActualLocation.Location.Line == marginItem.LineNumber)
                {
                    return true;
                }
            }

            return false;
        }
    }
    /// <summary>
    /// The shared creation policy means MEF keeps one instance of this updater for the container.
    /// </summary>
    [Export(typeof(ILineUpdater))]
    [PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    public class ConditionalBreakpointLineUpdater : LineUpdater<BreakpointInfo, ConditionalBreakpointEditorViewModel>
    {
        /// <summary>
        /// MEF supplies the margin item finder and the conditional breakpoint editor controller,
        /// whose events the base constructor then subscribes to.
        /// </summary>
        [System.ComponentModel.Composition.ImportingConstructor]
        public ConditionalBreakpointLineUpdater(IMarginItemFinder marginItemFinder, ConditionalBreakpointEditorWindowController controller) : base(marginItemFinder, controller)
        {
        }
    }

    /// <summary>
    /// Same wiring as the conditional updater, bound to the setter breakpoint window controller.
    /// </summary>
    [Export(typeof(ILineUpdater))]
    [PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    public class SetterBreakpointLineUpdater : LineUpdater<BreakpointInfo, SetterBreakpointEditorViewModel>
    {
        [System.ComponentModel.Composition.ImportingConstructor]
        public SetterBreakpointLineUpdater(IMarginItemFinder marginItemFinder, SetterBreakpointWindowController controller) : base(marginItemFinder, controller)
        {
        }
    }

    /// <summary>
    /// Same wiring, bound to the tracepoint editor controller with TracepointInfo as the breakpoint
    /// type.
    /// </summary>
    [Export(typeof(ILineUpdater))]
    [PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    public class TracepointLineUpdater : LineUpdater<TracepointInfo, TracepointEditorViewModel>
    {
        [System.ComponentModel.Composition.ImportingConstructor]
        public TracepointLineUpdater(IMarginItemFinder marginItemFinder, TracepointEditorWindowController controller) : base(marginItemFinder, controller)
        {
        }
    }
}
