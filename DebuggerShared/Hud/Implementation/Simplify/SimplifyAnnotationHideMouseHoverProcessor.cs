/*
 * While the "RunToClick" adornment layer holds a FrameworkElement, this processor fades out
 * Simplify result and green-arrow adornments on the line under the mouse and fades them back in on
 * every other line. On each mouse move, the pointer is turned into a view coordinate and the text
 * line under it is found. Then each adornment in the view's OverlappingAdornmentsManager gets a
 * 150 ms opacity animation. The processor ignores moves until it is created active or Activate is
 * called, and it does nothing on pre-VS15.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using DebuggerShared.Hud.Floating;
using DebuggerShared.Hud.Implementation.Precognition.GreenArrowNextLine;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.Controller;
using SafeDebuggerShared.Visualizer.Controller;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Formatting;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Utilities;
using SolvaVex.Infrastructure.Common;

namespace DebuggerShared.Hud.Implementation.Simplify
{
    internal class SimplifyAnnotationHideMouseHoverProcessor : MouseProcessorBase
    {
        /// <summary>
        /// False until the provider starts or Activate runs; while false, every mouse move is
        /// ignored.
        /// </summary>
        private bool _active;
        private readonly IWpfTextView _view;
        private readonly IVsTextView _viewAdapter;
        private readonly IRoslynServices _roslyn;
        /// <summary>
        /// Line under the pointer at the last move; it is kept unchanged when the pointer is below
        /// all lines and no line is found.
        /// </summary>
        private ITextViewLine CurrentLine { get; set; }

        public SimplifyAnnotationHideMouseHoverProcessor(IWpfTextView wpfTextView, IRoslynServices roslyn, DebugController debugController, bool active)
        {
            _view = wpfTextView;
            _roslyn = roslyn;
            _active = active;
            // Legacy view adapter; mouse moves are ignored while it is null.
            _viewAdapter = VisualStudioServices.VsEditorAdaptersFactoryService.GetViewAdapter(wpfTextView);
        }

        public void Activate()
        {
            _active = true;
        }

        /// <summary>
        /// Errors are logged without showing UI, so a failure here does not propagate into the
        /// editor's mouse handling.
        /// </summary>
        public override void PostprocessMouseMove(MouseEventArgs e)
        {
            if (!_active) {
                return;
            }
            if (VisualStudioServices.PreVS15)
            {
                return;
            }
            try
            {
                if (_viewAdapter == null)
                {
                    return;
                }
                var viewportPos = GetViewportPosition(e);
                var line = _view.TextViewLines.GetTextViewLineContainingYCoordinate(viewportPos.Y);
                if (line != null) {
                    CurrentLine = line;
                    FixRunToClickButtonAndSolvaVexSimplifyHudIntersections();
                }
                base.PreprocessMouseMove(e);

            }
            catch (Exception exception)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Mouse", exception);
            }
        }

        /// <summary>
        /// The position relative to the visual element is shifted by the viewport's left and top
        /// into view coordinates, which the TextViewLines lookup expects. Example: pointer 40 px
        /// down with ViewportTop 300 gives Y 340.
        /// </summary>
        private Point GetViewportPosition(MouseEventArgs e)
        {
            var position = e.GetPosition(_view.VisualElement);
            position.Offset(_view.ViewportLeft, _view.ViewportTop);
            return position;

        }

        /// <summary>
        /// Only adornments whose wrapper child is a SimplifyResultView or GreenArrowView are
        /// touched. An animation starts only when opacity is not already at its target, so once a
        /// fade has finished, a move that leaves the line state the same starts no new animation.
        /// </summary>
        private void FixRunToClickButtonAndSolvaVexSimplifyHudIntersections()
        {
            if (CurrentLine?.Snapshot == null)
            {
                return;
            }
            if (!RunToClickOptionEnabled())
            {
                return;
            }
            var currentLine = CurrentLine.Start.GetContainingLine().LineNumber;
            OverlappingAdornmentsManager overlappingAdornmentsManager;
            // The manager is looked up in the view's property bag; without one, nothing changes.
            if (_view.Properties.TryGetProperty(typeof(OverlappingAdornmentsManager), out overlappingAdornmentsManager))
            {
               foreach (var manager in overlappingAdornmentsManager.AdornmentManagers)
               {
                   foreach (var adornment in manager.Adornments)
                   {
                        var adornmentElement = (FrameworkElement)(adornment.Value.AdornmentWrapper?.Child as SimplifyResultView) ??
                                               adornment.Value.AdornmentWrapper?.Child as GreenArrowView;
                       if (adornmentElement == null)
                       {
                           continue;
                       }
                       // The key's span is resolved against the view's current snapshot, so its
                       // line number can be compared with the pointer line.
                       var adornmentSpan = adornment.Key.GetSpan(_view.TextSnapshot);
                       var line = adornmentSpan.Start.GetContainingLine().LineNumber;
                       var opacity = adornmentElement.Opacity;
                       if (currentLine == line)
                       {
                           if (opacity != 0) {
                               var opacityChange = new DoubleAnimation(opacity, 0, TimeSpan.FromMilliseconds(150));
                               adornmentElement.BeginAnimation(UIElement.OpacityProperty, opacityChange);
                           }
                       }
                       else
                       {
                           if (opacity != 1) {
                              var opacityChange = new DoubleAnimation(opacity, 1,TimeSpan.FromMilliseconds(150));
                              adornmentElement.BeginAnimation(UIElement.OpacityProperty, opacityChange);
                           }
                       }
                   }
               }
            }
        }

        /// <summary>
        /// Run To Click counts as on only when its adornment layer exists and holds at least one
        /// FrameworkElement adornment.
        /// </summary>
        private bool RunToClickOptionEnabled()
        {
            var layer = _view.GetAdornmentLayer("RunToClick");

            if (layer == null) {
                return false;
            }
            return layer.Elements.Any(e => e.Adornment is FrameworkElement);
        }
    }

}
