/*
 * Ties the ExceptionImminent text classification into the editor. The provider exports a
 * classification tagger for code views that marks text with that type under its key, and the
 * visualization pairs it with the open text views through TextClassifierVisualization.
 */
using DebuggerShared.Hud.Implementation.Identifier;
using DebuggerShared.Hud.TextClassifier;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;
using System.ComponentModel.Composition;

namespace DebuggerShared.Hud.Implementation.Precognition.ExceptionPrecognition
{
    [Export]
    [Export( typeof( IViewTaggerProvider ) )]
    [ContentType( "code" )]
    [TagType( typeof( ClassificationTag ) )]
    internal class ExceptionPrecognitionTextClassifierProvider : TextClassifierProvider
    {
        /// <summary>
        /// Passed to the base provider to identify this classifier.
        /// </summary>
        private const string Key = "ExceptionPrecognitionWarning";
        /// <summary>
        /// This static export defines the ExceptionImminent classification type, and the
        /// constructor looks it up in the registry by the same string, so the two names must match.
        /// </summary>
        [Export]
        [Name( "ExceptionImminent" )]
        internal static ClassificationTypeDefinition _classificationDefinition;

        [ImportingConstructor]
        public ExceptionPrecognitionTextClassifierProvider( IClassificationTypeRegistryService classificationTypeRegistryService )
            : base( Key, classificationTypeRegistryService.GetClassificationType( "ExceptionImminent" ) )
        {
        }
    }

    [Export]
    internal class ExceptionPrecognitionTextWarningVisualization : TextClassifierVisualization
    {
        /// <summary>
        /// Imports the provider through its plain [Export], tying this visualization to the
        /// exception classifier.
        /// </summary>
        [ImportingConstructor]
        public ExceptionPrecognitionTextWarningVisualization( OpenTextViewCollection openTextViewCollection, ExceptionPrecognitionTextClassifierProvider textClassifierProvider )
            : base( openTextViewCollection, textClassifierProvider )
        {
        }
    }
}
