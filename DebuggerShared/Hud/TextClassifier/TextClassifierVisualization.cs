/*
 * Gives every target the same classification tag, built from the provider's classification type,
 * and delivers it through that provider's per-view taggers. The target itself does not shape the
 * payload, so all spans get one look.
 */
using DebuggerShared.Extension_Methods;
using Microsoft.VisualStudio.Text.Tagging;

namespace DebuggerShared.Hud.TextClassifier
{
    public abstract class TextClassifierVisualization : HudVisualization<ClassificationTag>
    {
        /// <summary>
        /// Kept alongside the base class's provider field so that ClassificationType can be read
        /// when building payloads.
        /// </summary>
        private readonly TextClassifierProvider _textClassifierProvider;

        protected TextClassifierVisualization(
            OpenTextViewCollection openTextViewCollection, TextClassifierProvider textClassifierProvider) : base(
            openTextViewCollection, textClassifierProvider)
        {
            _textClassifierProvider = textClassifierProvider;
        }

        protected override ClassificationTag CreatePayload(VisualizationTarget target)
        {
            return new ClassificationTag(_textClassifierProvider.ClassificationType);
        }
    }
}
