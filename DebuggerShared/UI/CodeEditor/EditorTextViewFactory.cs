/*
 * MEF-exported factory that builds a standalone editable WPF text view host from a content type
 * and starting text. The content type is looked up by name in the registry, and a buffer holding
 * the text is created with it. A view with interactive, editable and analyzable roles is made over
 * that buffer and wrapped in a host.
 */
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;
using JetBrains.Annotations;
using System;
using System.ComponentModel.Composition;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Services.ErrorNotification;

namespace DebuggerShared.UI.CodeEditor
{
    [Export]
    public sealed class EditorTextViewFactory
    {
        private readonly ITextEditorFactoryService _textEditorFactory;
        private readonly ITextBufferFactoryService _textBufferFactory;
        private readonly IContentTypeRegistryService _contentTypeRegistry;

        /// <summary>
        /// Services come from MEF composition; any exception while storing them is logged without
        /// UI instead of being thrown.
        /// </summary>
        [ImportingConstructor]
        public EditorTextViewFactory(ITextEditorFactoryService textEditorFactory, ITextBufferFactoryService textBufferFactory, IContentTypeRegistryService contentTypeRegistry)
        {
            try
            {
                _textEditorFactory = textEditorFactory;
                _textBufferFactory = textBufferFactory;
                _contentTypeRegistry = contentTypeRegistry;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        /// <summary>
        /// Null arguments throw ArgumentNullException. Empty text is allowed and produces an empty
        /// buffer.
        /// </summary>
        public IWpfTextViewHost CreateEditorTextView([NotNull] EditorContentType forEditorContentType, [NotNull] string initialText)
        {
            if (forEditorContentType == null)
            {
                throw new ArgumentNullException("forEditorContentType");
            }
            if (initialText == null)
            {
                throw new ArgumentNullException("initialText");
            }

            var contentType = _contentTypeRegistry.GetContentType(forEditorContentType.TypeName);
            // A name the registry doesn't know throws InvalidOperationException, and the message
            // names the missing type.
            if (contentType == null)
            {
                throw new InvalidOperationException("Cannot find the " + forEditorContentType.TypeName + " content type among the registered types");
            }
            var buffer = _textBufferFactory.CreateTextBuffer(initialText, contentType);
            // These roles mark the view as one the user can interact with, edit, and that can be
            // analyzed.
            var roles = _textEditorFactory.CreateTextViewRoleSet("INTERACTIVE", "EDITABLE", "ANALYZABLE");
            var textView = _textEditorFactory.CreateTextView(buffer, roles);
            // setFocus is false, so creating the host doesn't move keyboard focus into the view.
            return _textEditorFactory.CreateTextViewHost(textView, setFocus: false);
        }
    }
}
