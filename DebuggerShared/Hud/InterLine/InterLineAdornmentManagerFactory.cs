/*
 * The editor calls Create for each code document view as a line transform source. The manager
 * built there gets this factory, an expander over the view's text-expander tagger, and the
 * stars-changed observers, all imported by MEF before Create runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.StatementsVisualization;
using JetBrains.Annotations;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Formatting;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;

namespace DebuggerShared.Hud.InterLine
{
    /// <summary>
    /// Gives every code view its InterLineAdornmentManager, which makes room between lines for the
    /// InterLineAdornmentTags the HUD taggers produce and draws them in the InterLineSolvaVexHud layer.
    /// </summary>
    [Export(typeof(ILineTransformSourceProvider))]
    [ContentType("code")]
    [TextViewRole(PredefinedTextViewRoles.Document)]
    internal sealed class InterLineAdornmentManagerFactory : ILineTransformSourceProvider
    {
        /// <summary>
        /// Declares the InterLineSolvaVexHud layer above the text and below the caret; MEF reads it
        /// from this exported field.
        /// </summary>
        [Export]
        [Name("InterLineSolvaVexHud")]
        [Order(After = PredefinedAdornmentLayers.Text, Before = PredefinedAdornmentLayers.Caret)]
        [UsedImplicitly]
        internal AdornmentLayerDefinition _adornmentLayer;

        [Import]
        internal IViewTagAggregatorFactoryService TagAggregatorFactoryService { get; set; }

        [Import]
        internal HudTextExpanderTaggerFactory TextExpanderTaggerFactory { get; set; }

        [ImportMany]
        internal IEnumerable<IStarsChangedObserver> StarsChangedObservers { get; set; }

        public ILineTransformSource Create(IWpfTextView textView)
        {
            try
            {
                // Stored as a singleton property of the view, so repeated Create calls for one
                // view return the same manager instead of building a second one with its own
                // expander.
                return textView.Properties.GetOrCreateSingletonProperty(() =>
                    new InterLineAdornmentManager(textView, this,
                        new InterLineAdornmentExpander(textView, TextExpanderTaggerFactory.GetTagger(textView)),
                        StarsChangedObservers));
            }
            catch (Exception e)
            {
                // A failure is logged without the error UI and null is returned, so no exception
                // reaches the editor.
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(e.Message, e);
                return null;
            }
        }
    }
}
