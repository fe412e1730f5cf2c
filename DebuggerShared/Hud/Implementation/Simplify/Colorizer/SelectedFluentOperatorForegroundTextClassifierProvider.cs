/*
 * Registers an editor classification type named SelectedFluentOperatorForegroundText and offers a
 * view tagger provider for code content that passes that type to the shared TextClassifierProvider
 * base.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Hud.TextClassifier;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;

namespace DebuggerShared.Hud.Implementation.Simplify.Colorizer
{
    [Export]
    [Export(typeof(IViewTaggerProvider))]
    [ContentType("code")]
    [TagType(typeof(ClassificationTag))]
    internal class SelectedFluentOperatorForegroundTextClassifierProvider : TextClassifierProvider
    {
        /// <summary>
        /// The key handed to the base is its own string, separate from the classification name, so
        /// changing one does not change the other.
        /// </summary>
        const string Key = "PurpleForegroundText";

        /// <summary>
        /// Exporting this field creates the classification type; its Name must match the
        /// constructor's lookup string.
        /// </summary>
        [Export]
        [Name("SelectedFluentOperatorForegroundText")]
        internal static ClassificationTypeDefinition _classificationDefinition;


        [ImportingConstructor]
        public SelectedFluentOperatorForegroundTextClassifierProvider(IClassificationTypeRegistryService classificationTypeRegistryService)
            : base(Key, classificationTypeRegistryService.GetClassificationType("SelectedFluentOperatorForegroundText"))
        {
        }
    }
}
