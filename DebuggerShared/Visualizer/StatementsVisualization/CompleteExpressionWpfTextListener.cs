/*
 * Exported through MEF as a listener for interactive text views, this attaches one CaretSuppressor
 * to each created view, so caret hiding follows the active expression view's focus.
 * GetOrCreateSingletonProperty keys the suppressor by its type in the view's property bag, so a
 * second notification for the same view reuses it instead of subscribing twice. Exceptions in the
 * constructor and in view creation are logged without showing notification UI.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Hud;
using DebuggerShared.Hud.Implementation.Simplify;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using JetBrains.Annotations;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;

namespace DebuggerShared.Visualizer.StatementsVisualization
{
    [ContentType("text")]
    [TextViewRole(PredefinedTextViewRoles.Interactive)]
    [Export]
    [Export(typeof(IWpfTextViewCreationListener))]
    internal class CompleteExpressionWpfTextListener : IWpfTextViewCreationListener
    {
        private readonly CompleteExpressionViewModelRepository _repository;
        private readonly OpenTextViewCollection _openTextViews;

        [ImportingConstructor]
        public CompleteExpressionWpfTextListener([NotNull] CompleteExpressionViewModelRepository repository, OpenTextViewCollection openTextViews)
        {
            try
            {
                _repository = repository;
                _openTextViews = openTextViews;
            }
            catch (System.Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        public void TextViewCreated(IWpfTextView textView)
        {
            try
            {
                textView.Properties.GetOrCreateSingletonProperty(() => new CaretSuppressor(textView, _repository));
            }
            catch (System.Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(ex.Message, ex);
            }
        }
    }
}
