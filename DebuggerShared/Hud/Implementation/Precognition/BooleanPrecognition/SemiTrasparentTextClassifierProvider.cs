/*
 * Supplies editor classification tags that make code text semi-transparent. It passes its key and
 * the type registered as SemiTransparent to the TextClassifierProvider base.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Hud.Implementation.ArgumentExeptionHud;
using DebuggerShared.Hud.TextClassifier;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;

namespace DebuggerShared.Hud.Implementation.Precognition.BooleanPrecognition
{
    [Export]
    [ContentType("code")]
    [Export(typeof(IViewTaggerProvider))]
    [TagType(typeof(ClassificationTag))]
    internal class SemiTrasparentTextClassifierProvider : TextClassifierProvider
    {
        private const string Key = "PrecognitionSemiTransparent";

        /// <summary>
        /// Exporting this static definition registers the SemiTransparent classification type with
        /// the editor. The constructor looks the type up by the same string, so the two names must
        /// stay equal.
        /// </summary>
        [Export]
        [Name("SemiTransparent")]
        internal static ClassificationTypeDefinition _classificationName;

        [ImportingConstructor]
        public SemiTrasparentTextClassifierProvider(IClassificationTypeRegistryService classificationTypeRegistryService)
            : base(Key, classificationTypeRegistryService.GetClassificationType("SemiTransparent"))
        {
            
        }
    }
}
