/*
 * Registers an editor classification type named GreenUnderlineText and offers a view tagger
 * provider for code content that passes that type, under the same-named key, to the shared
 * TextClassifierProvider base.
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
    internal class GreenUnderlineTextClassifierProvider : TextClassifierProvider
    {
        private const string Key = "GreenUnderlineText";

        /// <summary>
        /// Exporting this field creates the classification type, so its Name must match the string
        /// passed to GetClassificationType below.
        /// </summary>
        [Export]
        [Name("GreenUnderlineText")]
        internal static ClassificationTypeDefinition _classificationDefinition;


        [ImportingConstructor]
        public GreenUnderlineTextClassifierProvider(IClassificationTypeRegistryService classificationTypeRegistryService)
            : base(Key, classificationTypeRegistryService.GetClassificationType("GreenUnderlineText"))
        {
        }
    }
}
