/*
 * Pairs a complete-expression view model with its display type and stack pointer; after
 * construction only the IsVisible flag can change.
 */
namespace DebuggerShared.Hud.Implementation.Simplify
{
    internal class ViewModelMetaData
    {
        public ViewModelMetaData(ulong stackPointer, bool isVisible, StatementDisplayType type, DebuggerShared.Visualizer.StatementsVisualization.Model.CompleteExpressionViewModel viewModel)
        {
			StackPointer = stackPointer;
            IsVisible = isVisible;
            ViewModel = viewModel;
            Type = type;
        }
        public DebuggerShared.Visualizer.StatementsVisualization.Model.CompleteExpressionViewModel ViewModel { get; private set; }
        public StatementDisplayType Type { get; private set; }
        public ulong StackPointer { get; private set; }
        public bool IsVisible { get; set; }
    }
}
