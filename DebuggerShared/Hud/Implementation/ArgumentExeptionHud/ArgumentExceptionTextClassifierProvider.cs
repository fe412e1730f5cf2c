/*
 * Supplies editor classification tags under the ArgumentExceptionWarning key. It uses the
 * classification type registered under the name ExceptionImminent.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Hud.TextClassifier;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;

namespace DebuggerShared.Hud.Implementation.ArgumentExeptionHud
{
    [Export]
    [ContentType("code")]
    [Export(typeof(IViewTaggerProvider))]
    [TagType(typeof(ClassificationTag))]
    internal class ArgumentExceptionTextClassifierProvider : TextClassifierProvider
    {
        private const string Key = "ArgumentExceptionWarning";

        /// <summary>
        /// Exporting this definition registers ExceptionImminent with the editor. The constructor
        /// fetches the type by the same string, so renaming one without the other breaks the
        /// lookup.
        /// </summary>
        [Export]
        [Name("ExceptionImminent")]
        internal static ClassificationTypeDefinition _classificationDefinition;

        [ImportingConstructor]
        public ArgumentExceptionTextClassifierProvider(IClassificationTypeRegistryService classificationTypeRegistryService)
            : base(Key, classificationTypeRegistryService.GetClassificationType("ExceptionImminent"))
        {
            
        }
    }
}
