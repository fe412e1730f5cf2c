/*
 * Creates one TextBackgroundManager for each interactive text view of text content, since the
 * editor calls TextViewCreated on every such view it opens. Each call builds a fresh mapping from
 * the five tag positions to that view's named layers, plus a tag aggregator for the view, and
 * hands both to the manager. The manager is not stored; its subscriptions to the view and
 * aggregator events keep it alive until the view closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using DebuggerShared.Services.ErrorNotification;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;

namespace DebuggerShared.Hud.TextBackground
{
    [Export]
    [TextViewRole(PredefinedTextViewRoles.Interactive)]
    [ContentType("text")]
    [Export(typeof(IWpfTextViewCreationListener))]
    internal class TextBackgroundManagerFactory : IWpfTextViewCreationListener
    {
        private readonly SolvaVexPredefinedAdornmentLayersFactory _adornmentLayersFactory;

        [ImportingConstructor]
        public TextBackgroundManagerFactory(SolvaVexPredefinedAdornmentLayersFactory adornmentLayersFactory)
        {
            try
            {
                // A failure is only logged, without the error UI, so composition continues.
                _adornmentLayersFactory = adornmentLayersFactory;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        /// <summary>
        /// Set by MEF after construction, so it is available by the time the editor calls
        /// TextViewCreated.
        /// </summary>
        [Import]
        internal IViewTagAggregatorFactoryService TagAggregatorFactoryService { get; set; }

        public void TextViewCreated(IWpfTextView textView)
        {
            try
            {
                // Every position must appear here, because the manager indexes this dictionary by
                // each tag's Position and throws for a missing key.
                var mapping =
                    new Dictionary<TextBackgroundTag.TextBackgroundTagPosition, IAdornmentLayer>
                    {
                        {
                            TextBackgroundTag.TextBackgroundTagPosition.HideVSBackground,
                            _adornmentLayersFactory.GetAdornmentLayer(textView, SolvaVexPredefinedAdornmentLayersFactory.HideYellow)
                        },
                        {
                            TextBackgroundTag.TextBackgroundTagPosition.Background,
                            _adornmentLayersFactory.GetAdornmentLayer(textView, SolvaVexPredefinedAdornmentLayersFactory.Background)
                        },
                        {
                            TextBackgroundTag.TextBackgroundTagPosition.Selected,
                            _adornmentLayersFactory.GetAdornmentLayer(textView, SolvaVexPredefinedAdornmentLayersFactory.Selected)
                        },
                        {
                            TextBackgroundTag.TextBackgroundTagPosition.Hover,
                            _adornmentLayersFactory.GetAdornmentLayer(textView, SolvaVexPredefinedAdornmentLayersFactory.Hover)
                        },
                        {
                            TextBackgroundTag.TextBackgroundTagPosition.Mark,
                            _adornmentLayersFactory.GetAdornmentLayer(textView, SolvaVexPredefinedAdornmentLayersFactory.Mark)
                        }
                    };

                new TextBackgroundManager(textView, TagAggregatorFactoryService.CreateTagAggregator<TextBackgroundTag>(textView), mapping);
            }
            catch (Exception e)
            {
                // A failure leaves this view without backgrounds but does not stop the editor
                // opening it.
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(e.Message, e);
            }
        }
    }

}
