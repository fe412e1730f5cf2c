using System;

namespace DebuggerShared.Visualizer.FluentAnalysis
{
    /// <summary>
    /// How the results window moved to another part: selected directly, or stepped to the next or previous operator.
    /// </summary>
    public enum FluentResultNavigationType
    {
        Selection,
        MoveNext,
        MovePrevious,
    }

    /// <summary>
    /// The results window shows another part: how it got there and which panes it showed before and shows now.
    /// </summary>
    public class FluentPartChangedEventArgs : EventArgs
    {
        public FluentPartChangedEventArgs(FluentResultNavigationType navigationType, FluentExpressionResultDisplayType resultDisplayType, FluentExpressionResultDisplayType previousResultDisplayType)
        {
            NavigationType = navigationType;
            ResultDisplayType = resultDisplayType;
            PreviousResultDisplayType = previousResultDisplayType;
        }

        public FluentResultNavigationType NavigationType { get; }

        public FluentExpressionResultDisplayType ResultDisplayType { get; }

        public FluentExpressionResultDisplayType PreviousResultDisplayType { get; }
    }
}
