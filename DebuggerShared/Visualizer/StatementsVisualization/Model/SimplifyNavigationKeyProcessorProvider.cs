/*
 * MEF-exported key processor provider that, for document views of code content, creates a
 * SimplifyNavigationKeyProcessor sharing the single repository, ordered before the processors
 * named in the Order attributes.
 */
using System;
using System.ComponentModel.Composition;
using DebuggerShared.Hud.Implementation.Simplify;
using DebuggerShared.Services.ErrorNotification;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;

namespace DebuggerShared.Visualizer.StatementsVisualization.Model
{
    [Export(typeof(IKeyProcessorProvider))]
    [ContentType("code")]
    [TextViewRole(PredefinedTextViewRoles.Document)]
    [Name("SimplifyNavigationKeyPfrocessor")]
    [Order(Before ="VisualStudioKeyProcessor")]
    [Order(Before = "CodeLensKeyProcessorProvider")]
    class SimplifyNavigationKeyProcessorProvider : IKeyProcessorProvider
    {
        private readonly CompleteExpressionViewModelRepository _repository;

        [ImportingConstructor]
        public SimplifyNavigationKeyProcessorProvider(CompleteExpressionViewModelRepository repository)
        {
            // A failure is logged rather than thrown, so the constructor never throws.
            try
            {
                this._repository = repository;
            }
            catch (Exception ex)  { ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex); }
        }

        /// <summary>
        /// A new processor is created for each text view; if creation throws, the error is logged
        /// and null is returned.
        /// </summary>
        public KeyProcessor GetAssociatedProcessor(IWpfTextView wpfTextView)
        {
            try
            {

                return new SimplifyNavigationKeyProcessor(wpfTextView, _repository);
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(ex.Message, ex);
                return null;
            }
        }
    }
}
