using DebuggerShared.Helpers;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using DebuggerShared.Visualizer.WatchTree.UI;
using DebuggerShared.Visualizer.WatchTree.UI.ViewModels;

namespace DebuggerShared.Commands.Watch
{
    /// <summary>
    /// Shows an expression in the product's quick watch window instead of Visual Studio's: evaluated in
    /// the current frame, and, where editing is allowed, re-evaluated as the user edits it.
    /// </summary>
    public static class QuickWatchInterceptor
    {
        public static void ShowQuickWatch(string expressionText, bool allowEditing)
        {
            var expressionEvaluator = new VsSDKExpressionEvaluator();
            var viewModel = new QuickWatchViewModel(expressionText, expressionEvaluator,
                new[] { expressionEvaluator.EvaluateExpression(expressionText, true) })
            {
                AllowEditing = allowEditing
            };
            if (allowEditing)
            {
                viewModel.Buttons.Add(new ButtonViewModel
                {
                    Text = "_Reevaluate",
                    Command = new RelayCommand(o => viewModel.Reevaluate((string)o), o => true)
                });
            }

            new QuickWatchWindow(viewModel).ShowModal();
        }
    }
}
