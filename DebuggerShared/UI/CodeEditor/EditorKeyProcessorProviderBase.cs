/*
 * MEF-imported base that creates an EditorKeyProcessor for each WPF text view, from that view's
 * editor operations and the shared event aggregator.
 */
using System;
using System.ComponentModel.Composition;
using DebuggerShared.Services.ErrorNotification;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Operations;

namespace DebuggerShared.UI.CodeEditor
{
    public abstract class EditorKeyProcessorProviderBase : IKeyProcessorProvider
    {
        [Import]
        protected IEditorOperationsFactoryService EditorOperationsFactory { get; set; }

        [Import]
        protected EditorEventAggregator EventAggregator { get; set; }
        
        public KeyProcessor GetAssociatedProcessor(IWpfTextView wpfTextView)
        {
            try
            {
                // No multiline flag is passed, so these processors leave Return and Enter
                // unhandled.
                return new EditorKeyProcessor(EditorOperationsFactory.GetEditorOperations(wpfTextView), EventAggregator);
            }
            catch (Exception e)
            {
                // Creation failures are logged without UI, and null is returned instead of a
                // processor.
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(e.Message, e);
                return null;
            }
        }
    }
}
