/*
 * Provides the classification tagger for code views that the exception-origin visualization marks
 * text with. It passes this provider's key and the "ExceptionImminent" classification type,
 * exported here, to the shared TextClassifierProvider base.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Hud.TextClassifier;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;

namespace DebuggerShared.Hud.Implementation.ExternalCodeExeptionHud
{
    [Export(typeof(IViewTaggerProvider))]
    [ContentType("code")]
    [TagType(typeof(ClassificationTag))]
    [Export]
    internal class ExceptionOriginTextClassifierProvider : TextClassifierProvider
    {
        /// <summary>
        /// Identifies this classifier to the TextClassifierProvider base.
        /// </summary>
        private const string Key = "ExternalCodeExceptionWarning";
        
        /// <summary>
        /// Exported definition of the classification type; the constructor looks it up by the same
        /// name, so the two strings must stay equal.
        /// </summary>
        [Export]
        [Name("ExceptionImminent")]
        internal static ClassificationTypeDefinition _classificationDefinition; 

        [ImportingConstructor]
        public ExceptionOriginTextClassifierProvider(IClassificationTypeRegistryService classificationTypeRegistryService)
            : base(Key, classificationTypeRegistryService.GetClassificationType("ExceptionImminent"))
        { }
    }
}
