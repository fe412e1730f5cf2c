/*
 * Creates a TracepointClassificationTagger for each editable view of the tracepoint content type.
 * It passes the tagger the classification registry that MEF injects into the constructor. Failures
 * in either step are logged without error UI, leaving a null registry or a null tagger.
 */
using System;
using System.ComponentModel.Composition;
using System.IO.MemoryMappedFiles;
using DebuggerShared;
using DebuggerShared.Services.ErrorNotification;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;

namespace DebuggerShared.Visualizer.TracePoints.Editor.SyntaxHighlighting
{
    [Export(typeof(IViewTaggerProvider))]
    [ContentType(TracepointEditorCSharpType.ContentTypeName)]
    [TextViewRole(PredefinedTextViewRoles.Editable)]
    [TagType(typeof(ClassificationTag))]
    public class TracepointClassificationTaggerProvider : IViewTaggerProvider
    {
        private readonly IClassificationTypeRegistryService _classificationTypeRegistryService;

        [ImportingConstructor]
        public TracepointClassificationTaggerProvider(IClassificationTypeRegistryService classificationTypeRegistryService)
        {
            try
            {
                _classificationTypeRegistryService = classificationTypeRegistryService;
            }
            catch(Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        public ITagger<T> CreateTagger<T>(ITextView textView, ITextBuffer buffer) where T : ITag
        {
            try
            {
                // The 'as' cast returns null for any requested T other than ClassificationTag,
                // instead of throwing.
                return new TracepointClassificationTagger(_classificationTypeRegistryService) as ITagger<T>;
            }
            catch(Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(ex.Message, ex);
                return null;
            }
        }
    }
}
