/*
 * MEF provider that creates a quick-action margin for debuggable C# editor views and pairs it with
 * a MarginController. Both objects are stored in the view's property bag, so each view gets a
 * single margin and a single controller. The static GetController lets other code read the
 * controller back from any view.
 */
#region using

using DebuggerShared.Helpers.License;
using System;
using System.ComponentModel.Composition;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.ContextActions;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;
using JetBrains.Annotations;

#endregion

namespace Visualizer2010.Margin
{
    [Name("QuickActionMargin")]
    [Export(typeof(IWpfTextViewMarginProvider))]
    [MarginContainer("LeftSelection")]
    [Order(Before = "LineNumber")] // Place before the line number margin
    [ContentType("csharp")]
    [TextViewRole("DEBUGGABLE")]
    public class QuickActionMarginProvider : IWpfTextViewMarginProvider
    {
        /// <summary>
        /// The two keys must differ, or the second GetOrCreateSingletonProperty call would find the
        /// margin under the same key and never create a controller.
        /// </summary>
        private const string MarginKey = "QuickActionMargin";
        private const string ControllerKey = "QuickActionMarginController";

        private readonly ITrialData _trialData;
        private readonly ContextActionsVisualizationController _visualizationController;

        [ImportingConstructor]
        public QuickActionMarginProvider(
            ITrialData trialData,
            [NotNull] ContextActionsVisualizationController visualizationController)
        {
            try
            {
                _trialData = trialData;
                _visualizationController = visualizationController;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }


        public IWpfTextViewMargin CreateMargin(IWpfTextViewHost wpfTextViewHost, IWpfTextViewMargin marginContainer)
        {
            try
            {
                var textView = wpfTextViewHost.TextView;

                // If CreateMargin runs again for the same view, the existing margin is returned
                // instead of a second one being built.
                var margin = textView.Properties.GetOrCreateSingletonProperty(MarginKey, () => new QuickActionMargin());

                // The controller is built once per view around the margin above, using the
                // imported trial data and visualization controller. Its return value is not kept
                // because GetController reads it back from the property bag.
                textView.Properties.GetOrCreateSingletonProperty(ControllerKey, () =>
                {
                    return new MarginController(textView, margin, _trialData, _visualizationController);
                });
                return margin;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Failed to create margin", ex);
                // After logging, the exception is rethrown so the caller still sees the failure.
                throw;
            }
        }

        [CanBeNull]
        public static MarginController GetController(ITextView view)
        {
            // TryGetProperty leaves controller null for a view where CreateMargin never ran, such
            // as a view that is not C# or not debuggable, so callers must handle null.
            view.Properties.TryGetProperty(ControllerKey, out MarginController controller);
            return controller;
        }
    }
}
