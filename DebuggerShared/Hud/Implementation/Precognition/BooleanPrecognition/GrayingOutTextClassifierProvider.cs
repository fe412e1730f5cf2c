using DebuggerShared.Hud.TextClassifier;
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;

namespace DebuggerShared.Hud.Implementation.Precognition.BooleanPrecognition
{
    [Export]
    [Export(typeof(IViewTaggerProvider))]
    [ContentType("code")]
    [TagType(typeof(ClassificationTag))]
    internal class GrayingOutTextClassifierProvider : TextClassifierProvider
    {
        [Export]
        [Name("GrayOut")]
        internal static ClassificationTypeDefinition _classificationName;

        private const string Key = "PrecognitionGrayOut";

        [ImportingConstructor]
        public GrayingOutTextClassifierProvider(IClassificationTypeRegistryService classificationTypeRegistryService) :base(Key, classificationTypeRegistryService.GetClassificationType("GrayOut"))
        {}
    }
}
