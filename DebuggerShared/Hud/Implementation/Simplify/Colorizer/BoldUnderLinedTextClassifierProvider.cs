/*
 * Registers an editor classification type named SolvaVexContextFormatDefinition2 and offers a
 * public view tagger provider for code content that passes that type, with its own key, to the
 * shared TextClassifierProvider base.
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
    public class BoldUnderLinedTextClassifierProvider : TextClassifierProvider
    {
        private const string Key = "BoldUnderLinedClassifierProvider";

        /// <summary>
        /// This Name and the string in the constructor's lookup must stay identical, or the lookup
        /// finds no registered type.
        /// </summary>
        [Export]
        [Name("SolvaVexContextFormatDefinition2")]
        internal static ClassificationTypeDefinition _classificationDefinition;


        [ImportingConstructor]
        public BoldUnderLinedTextClassifierProvider(IClassificationTypeRegistryService classificationTypeRegistryService)
            : base(Key, classificationTypeRegistryService.GetClassificationType("SolvaVexContextFormatDefinition2"))
        {
        }
    }
}
