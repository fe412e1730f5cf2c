/*
 * Hides the exception helper UI that Visual Studio draws in code editors while debugging, when the
 * exception-annotation setting is on. For each primary code view it finds the "ExceptionHelper"
 * adornment layer, and a per-view manipulator watches that layer's layout passes and counts its
 * child elements. When one child first appears it asks the exception helper service's session to
 * remove the floating view, and when two appear, the pinned view. A counter stops repeated
 * removals until the layer empties, the setting is turned off, or the debugger enters run or
 * design mode, and every subscription is dropped when the view closes.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Services.EventArgs;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;
using ReflectionMagic;

namespace DebuggerShared.Services.Exceptions
{
    /// <summary>
    /// MEF picks up this export, and the editor calls TextViewCreated for each primary-document
    /// view whose content type is Code or derives from it.
    /// </summary>
    [Export(typeof(IWpfTextViewCreationListener))]
    [ContentType("Code")]
    [TextViewRole(PredefinedTextViewRoles.PrimaryDocument)]
    public class VisualStudioExceptionAnnotationManipulatorService : IWpfTextViewCreationListener
    {
        private const string VS_15_EXCEPTION_AORNMENT_LAYER_NAME = "ExceptionHelper";

        public void TextViewCreated(IWpfTextView textView)
        {
            try
            {
                // When VisualStudioServices.PreVS15 is true nothing is hooked; any exception is
                // only logged so that opening the view goes on.
                if (VisualStudioServices.PreVS15) return ;
                ListenToExceptionAdornmentChanges(textView);
            }
            catch (System.Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(e.Message, e);
            }
        }

        private static void ListenToExceptionAdornmentChanges(IWpfTextView textView)
        {
            try
            {
                var exceptionAdornmentLayer = textView.GetAdornmentLayer(VS_15_EXCEPTION_AORNMENT_LAYER_NAME);
                // Views without this layer get no manipulator at all.
                if (exceptionAdornmentLayer == null) return;

                AddVisualStudio2017ExceptionAnnotationManipulator(textView, exceptionAdornmentLayer);
            }
            catch (System.Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Exception while we try to suppress vs 2015 exception annotation", e);
            }
        }

        private static void AddVisualStudio2017ExceptionAnnotationManipulator(IWpfTextView textView, IAdornmentLayer exceptionAdornmentLayer)
        {
            // The instance is not stored anywhere; it stays reachable through the event handlers
            // its constructor subscribes.
            new VisualStudioExceptionAnnotationManipulator(textView, exceptionAdornmentLayer);
        }

        private class VisualStudioExceptionAnnotationManipulator
        {
            private readonly IWpfTextView _wpfTextView;
            private readonly Canvas _adornmentLayerAsPanel;
            /// <summary>
            /// Child count recorded at the last removal attempt; 0 means the next appearance of the
            /// helper will be removed. The counter is reset by an empty layer, by the setting being
            /// off and by debugger mode changes.
            /// </summary>
            private int _lastNumbreOfAdornmentChildren;
            /// <summary>
            /// Static, so one resolved service object is shared by the manipulators of all views.
            /// </summary>
            private static object _exceptionHelperService;

            public VisualStudioExceptionAnnotationManipulator(IWpfTextView wpfTextView, IAdornmentLayer exceptionAnnotationAdornmentLayer)
            {
                _wpfTextView = wpfTextView;
                _wpfTextView.Closed += _wpfTextView_Closed;
                VisualStudioEvents.DebuggerEnterRunMode += VisualStudioEvents_DebuggerEnterRunMode;
                VisualStudioEvents.DebuggerEnterDesignMode += VisualStudioEvents_DebuggerEnterDesignMode;
                // The layer is treated as a WPF Canvas so that its Children and layout events can
                // be observed; if it is not one, only the debugger and Closed hooks stay active.
                _adornmentLayerAsPanel = exceptionAnnotationAdornmentLayer as Canvas;
                if (_adornmentLayerAsPanel == null) return;

                // A layer that is already loaded is hooked at once, otherwise hooking waits for
                // Loaded; removing before adding keeps a single LayoutUpdated subscription if this
                // runs twice.
                if (_adornmentLayerAsPanel.IsLoaded)
                {
                    _adornmentLayerAsPanel.LayoutUpdated -= AdornmentLayerAsPanelOnLayoutUpdated;
                    _adornmentLayerAsPanel.LayoutUpdated += AdornmentLayerAsPanelOnLayoutUpdated;
                    return;
                }

                _adornmentLayerAsPanel.Loaded += AdornmentLayerAsPanelOnLoaded;
            }

            /// <summary>
            /// Resolved lazily by service GUID on first use; a null result is not cached, so the
            /// lookup runs again on the next access.
            /// </summary>
            private static object ExceptionHelperService
                => _exceptionHelperService ?? (_exceptionHelperService =
                       ServiceProvider.GlobalProvider.GetService(new Guid("2B1C241D-145A-4974-A409-E20DBF280577")));

            private void AdornmentLayerAsPanelOnLoaded(object sender, RoutedEventArgs routedEventArgs)
            {
                // Loaded is detached at once, so this acts only once per manipulator.
                _adornmentLayerAsPanel.Loaded -= AdornmentLayerAsPanelOnLoaded;
                _adornmentLayerAsPanel.LayoutUpdated -= AdornmentLayerAsPanelOnLayoutUpdated;
                _adornmentLayerAsPanel.LayoutUpdated += AdornmentLayerAsPanelOnLayoutUpdated;
            }

            private void AdornmentLayerAsPanelOnLayoutUpdated(object sender, System.EventArgs eventArgs)
            {
                var adornmentLayerAsPanel = _adornmentLayerAsPanel;
                var children = adornmentLayerAsPanel?.Children?.OfType<FrameworkElement>() ?? Enumerable.Empty<FrameworkElement>();

                // Materialised once so that Any and Count below do not enumerate the children
                // twice.
                var frameworkElements = children as FrameworkElement[] ?? children.ToArray();

                if (!frameworkElements.Any())
                {
                    // Reset this number because now the entire adornment layer deleted from UI because there is no exceptions on editor anymore
                    _lastNumbreOfAdornmentChildren = 0;
                    return;
                }

                // While the setting is off nothing is removed, and the counter is reset so that
                // enabling it acts on the next appearance.
                if (!ElviRioSettings.Default.IsExceptionAnnotationEnabled)
                {
                    _lastNumbreOfAdornmentChildren = 0;
                    return;
                }

                var currentNumberOfAdornmentChildren = frameworkElements.Count();

                // Example: the counter is 0 and a layout pass finds 1 child, so the floating view
                // is removed and the counter becomes 1. Later passes with 1 or 2 children do
                // nothing until the layer empties or the debugger mode changes.
                if (_lastNumbreOfAdornmentChildren == 0 && currentNumberOfAdornmentChildren == 1)
                {
                    try
                    {
                        // ReflectionMagic's dynamic wrapper reaches the service's _session member
                        // and its method at runtime; if either cannot be found, the call throws
                        // and the catch below handles it.
                        var exceptionHelperServiceAsDynamic = ExceptionHelperService.AsDynamic();
                        exceptionHelperServiceAsDynamic._session.RemoveFloatingView();
                        _lastNumbreOfAdornmentChildren++;
                    }
                    catch (System.Exception ex)
                    {
                        // On failure the counter still takes the current count, so the same layout
                        // state is not retried on every layout pass.
                        _lastNumbreOfAdornmentChildren = currentNumberOfAdornmentChildren;
                        ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Exception while hiding vs 2017 floating exception view", ex);
                    }
                }
                else if (_lastNumbreOfAdornmentChildren == 0 && currentNumberOfAdornmentChildren == 2)
                {
                    try
                    {
                        var exceptionHelperServiceAsDynamic = ExceptionHelperService.AsDynamic();
                        exceptionHelperServiceAsDynamic._session.RemovePinnedView();
                        _lastNumbreOfAdornmentChildren = currentNumberOfAdornmentChildren;
                    }
                    catch (System.Exception ex)
                    {
                        _lastNumbreOfAdornmentChildren = currentNumberOfAdornmentChildren;
                        ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Exception while hiding vs 2017 Pinned exception control", ex);
                    }
                }
            }

            private void VisualStudioEvents_DebuggerEnterDesignMode(object sender, DebugModeChangedEventArgs e)
            {
                // Entering design mode starts the next debug session from a zero count.
                _lastNumbreOfAdornmentChildren = 0;
            }

            private void VisualStudioEvents_DebuggerEnterRunMode(object sender, DebugModeChangedEventArgs e)
            {
                // Entering run mode also clears the count, so the helper shown at the next break
                // is handled again.
                _lastNumbreOfAdornmentChildren = 0;
            }

            private void _wpfTextView_Closed(object sender, System.EventArgs e)
            {
                // The debugger events are static, so they would keep this instance alive after the
                // view closes unless they are unsubscribed here.
                VisualStudioEvents.DebuggerEnterRunMode -= VisualStudioEvents_DebuggerEnterRunMode;
                VisualStudioEvents.DebuggerEnterDesignMode -= VisualStudioEvents_DebuggerEnterDesignMode;
                _wpfTextView.Closed -= _wpfTextView_Closed;
                if (_adornmentLayerAsPanel == null) return;
                _adornmentLayerAsPanel.Loaded -= AdornmentLayerAsPanelOnLoaded;
                _adornmentLayerAsPanel.LayoutUpdated -= AdornmentLayerAsPanelOnLayoutUpdated;
            }
        }
    }
}
