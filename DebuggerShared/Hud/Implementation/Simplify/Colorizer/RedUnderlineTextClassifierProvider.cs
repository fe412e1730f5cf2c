/*
 * Registers an editor classification type named RedUnderlineText and offers a view tagger provider
 * for code content that passes that type, under the same-named key, to the shared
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
    internal class RedUnderlineTextClassifierProvider : TextClassifierProvider
    {
        private const string Key = "RedUnderlineText";

        /// <summary>
        /// Exporting this field creates the classification type; its Name must match the string the
        /// constructor looks up.
        /// </summary>
        [Export]
        [Name("RedUnderlineText")]
        internal static ClassificationTypeDefinition _classificationDefinition;


        [ImportingConstructor]
        public RedUnderlineTextClassifierProvider(IClassificationTypeRegistryService classificationTypeRegistryService)
            : base(Key, classificationTypeRegistryService.GetClassificationType("RedUnderlineText"))
        {
        }
    }
}
