using Xunit;

namespace Tests.Views
{
    public class Views020Tests
    {
        [Theory]
        [InlineData("020_DebuggerShared/src/UI/AddSetterBreakpoints/BreakpointEditorWindow.xaml")]
        [InlineData("020_DebuggerShared/src/UI/AddSetterBreakpoints/DisableJustMyCodeDebuggingWindow.xaml")]
        [InlineData("020_DebuggerShared/src/Visualizer/Tracepoints/TracepointEditorWindow.xaml")]
        [InlineData("020_DebuggerShared/src/Visualizer/Tracepoints/TracepointsControl.xaml")]
        [InlineData("020_DebuggerShared/src/Visualizer/Exceptions/ExceptionsControl.xaml")]
        [InlineData("020_DebuggerShared/src/Visualizer/ForEach/Control/ForEachControl.xaml")]
        [InlineData("020_DebuggerShared/src/Search/IntelliSearchBox.xaml")]
        [InlineData("020_DebuggerShared/src/Visualizer/Pinned/Control/PinnedControl.xaml")]
        [InlineData("020_DebuggerShared/src/Commands/Compare/ComparisonCandidateSelectorView.xaml")]
        [InlineData("020_DebuggerShared/src/Hud/Implementation/FluentAnalysis/FluentExceptionView.xaml")]
        [InlineData("020_DebuggerShared/src/SolvaVex/DebuggerShared/Pro/UI/InfoTipContainer.xaml")]
        [InlineData("020_DebuggerShared/src/Visualizer/WatchTree/UI/FilterCreation/CreateFilterWindow.xaml")]
        [InlineData("020_DebuggerShared/src/Commands/Export/ExportObjectView.xaml")]
        [InlineData("020_DebuggerShared/src/Visualizer/WatchTree/UI/fluentgenericwatchcontrol.xaml")]
        [InlineData("020_DebuggerShared/src/Visualizer/FluentAnalysis/FluentExpressionResultsView.xaml")]
        [InlineData("020_DebuggerShared/src/Hud/Implementation/FluentAnalysis/FluentExpressionPartView.xaml")]
        [InlineData("020_DebuggerShared/src/Visualizer/FluentAnalysis/FluentPartDataTipWindow.xaml")]
        [InlineData("020_DebuggerShared/src/Hud/Implementation/PostException/PostExceptionView.xaml")]
        [InlineData("020_DebuggerShared/src/Hud/Implementation/SetterBreakpointHit/SetterBreakpointHitNotificationView.xaml")]
        [InlineData("020_DebuggerShared/src/Extension_Methods/Helpers/StackFramePopup.xaml")]
        [InlineData("020_DebuggerShared/src/Hud/Implementation/Recursion/RecursionAnnotationView.xaml")]
        [InlineData("020_DebuggerShared/src/Visualizer/WatchTree/UI/SharedResources.xaml")]
        public void ViewBindsItsDataContextAndHandlers(string xaml)
        {
            Assert.Empty(XamlViewCheck.Problems(xaml));
        }
    }
}
