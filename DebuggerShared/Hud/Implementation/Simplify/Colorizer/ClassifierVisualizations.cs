/*
 * Pairs text classifier providers with TextClassifierVisualizations, one exported class per text
 * style: bold, black, red and green foreground, strikethrough, bold underlined, semibold and the
 * selected fluent operator's foreground. Each visualization only hands the open text views and its
 * provider to the base class, which does the work. Only the strikethrough provider is declared
 * here; it exports its own classification type and tags code views with it.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Hud.TextClassifier;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;

namespace DebuggerShared.Hud.Implementation.Simplify.Colorizer
{
    /// <summary>
    /// Exported by its concrete type, so a controller can import exactly this style.
    /// </summary>
    [Export]
    internal class BoldTextVisualization : TextClassifierVisualization
    {
        [ImportingConstructor]
        public BoldTextVisualization(OpenTextViewCollection openTextViewCollection, BoldTextClassifierProvider textClassifierProvider)
            : base(openTextViewCollection, textClassifierProvider)
        {
        }
    }

    [Export]
    internal class BlackForegroundVisualization : TextClassifierVisualization
    {
        [ImportingConstructor]
        public BlackForegroundVisualization(OpenTextViewCollection openTextViewCollection, BlackForegroundClassifierProvider textClassifierProvider)
            : base(openTextViewCollection, textClassifierProvider)
        {
        }
    }

    [Export]
    internal class RedForegroundTextVisualization : TextClassifierVisualization
    {
        [ImportingConstructor]
        public RedForegroundTextVisualization(OpenTextViewCollection openTextViewCollection, RedForegroundTextClassifierProvider textClassifierProvider)
            : base(openTextViewCollection, textClassifierProvider)
        {
        }
    }

    [Export]
    internal class GreenForegroundTextVisualization : TextClassifierVisualization
    {
        [ImportingConstructor]
        public GreenForegroundTextVisualization(OpenTextViewCollection openTextViewCollection, GreenForegroundTextClassifierProvider textClassifierProvider)
            : base(openTextViewCollection, textClassifierProvider)
        {
        }
    }

    /// <summary>
    /// Both exports are needed: the editor finds this as an IViewTaggerProvider for code views
    /// producing ClassificationTags, and StrikethroughTextVisualization imports it by its own type.
    /// </summary>
    [Export]
    [Export(typeof(IViewTaggerProvider))]
    [ContentType("code")]
    [TagType(typeof(ClassificationTag))]
    internal class StrikethroughTextClassifierProvider : TextClassifierProvider
    {
        private const string Key = "Strikethrough";

        /// <summary>
        /// Registers the Strikethrough classification type with the editor; the constructor looks
        /// it up by the same name, so the Name attribute and the string passed to
        /// GetClassificationType must stay equal.
        /// </summary>
        [Export]
        [Name("Strikethrough")]
        internal static ClassificationTypeDefinition _classificationDefinition;

        /// <summary>
        /// The lookup needs the exported definition above to be registered by the time this
        /// provider is built.
        /// </summary>
        [ImportingConstructor]
        public StrikethroughTextClassifierProvider(IClassificationTypeRegistryService classificationTypeRegistryService)
            : base(Key, classificationTypeRegistryService.GetClassificationType("Strikethrough"))
        {
        }
    }

    [Export]
    internal class StrikethroughTextVisualization : TextClassifierVisualization
    {
        [ImportingConstructor]
        public StrikethroughTextVisualization(OpenTextViewCollection openTextViewCollection, StrikethroughTextClassifierProvider textClassifierProvider)
            : base(openTextViewCollection, textClassifierProvider)
        {
        }
    }

    [Export]
    internal class BoldUnderLinedTextVisualization : TextClassifierVisualization
    {
        [ImportingConstructor]
        public BoldUnderLinedTextVisualization(OpenTextViewCollection openTextViewCollection, BoldUnderLinedTextClassifierProvider textClassifierProvider)
            : base(openTextViewCollection, textClassifierProvider)
        {
        }
    }

    [Export]
    internal class SemiBoldTextVisualization : TextClassifierVisualization
    {
        [ImportingConstructor]
        public SemiBoldTextVisualization(OpenTextViewCollection openTextViewCollection, SemiBoldTextClassifierProvider textClassifierProvider)
            : base(openTextViewCollection, textClassifierProvider)
        {
        }
    }

    [Export]
    internal class SelectedFluentOperatorForegroundTextVisualization : TextClassifierVisualization
    {
        [ImportingConstructor]
        public SelectedFluentOperatorForegroundTextVisualization(OpenTextViewCollection openTextViewCollection, SelectedFluentOperatorForegroundTextClassifierProvider textClassifierProvider)
            : base(openTextViewCollection, textClassifierProvider)
        {
        }
    }
}
