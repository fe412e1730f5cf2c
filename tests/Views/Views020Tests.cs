using System;
using System.IO;
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Xunit;

namespace Tests.Views
{
    public class Views020Tests
    {
        [Theory]
        [InlineData("DebuggerShared/UI/AddSetterBreakpoints/BreakpointEditorWindow.xaml")]
        [InlineData("DebuggerShared/UI/AddSetterBreakpoints/DisableJustMyCodeDebuggingWindow.xaml")]
        [InlineData("DebuggerShared/Visualizer/Tracepoints/TracepointEditorWindow.xaml")]
        [InlineData("DebuggerShared/Visualizer/Tracepoints/TracepointsControl.xaml")]
        [InlineData("DebuggerShared/Visualizer/Exceptions/ExceptionsControl.xaml")]
        [InlineData("DebuggerShared/Visualizer/ForEach/Control/ForEachControl.xaml")]
        [InlineData("DebuggerShared/Search/IntelliSearchBox.xaml")]
        [InlineData("DebuggerShared/Visualizer/Pinned/Control/PinnedControl.xaml")]
        [InlineData("DebuggerShared/Commands/Compare/ComparisonCandidateSelectorView.xaml")]
        [InlineData("DebuggerShared/Hud/Implementation/FluentAnalysis/FluentExceptionView.xaml")]
        [InlineData("DebuggerShared/SolvaVex/DebuggerShared/Pro/UI/InfoTipContainer.xaml")]
        [InlineData("DebuggerShared/Visualizer/WatchTree/UI/FilterCreation/CreateFilterWindow.xaml")]
        [InlineData("DebuggerShared/Commands/Export/ExportObjectView.xaml")]
        [InlineData("DebuggerShared/Visualizer/WatchTree/UI/fluentgenericwatchcontrol.xaml")]
        [InlineData("DebuggerShared/Visualizer/FluentAnalysis/FluentExpressionResultsView.xaml")]
        [InlineData("DebuggerShared/Hud/Implementation/FluentAnalysis/FluentExpressionPartView.xaml")]
        [InlineData("DebuggerShared/Visualizer/FluentAnalysis/FluentPartDataTipWindow.xaml")]
        [InlineData("DebuggerShared/Hud/Implementation/PostException/PostExceptionView.xaml")]
        [InlineData("DebuggerShared/Hud/Implementation/SetterBreakpointHit/SetterBreakpointHitNotificationView.xaml")]
        [InlineData("DebuggerShared/Extension_Methods/Helpers/StackFramePopup.xaml")]
        [InlineData("DebuggerShared/Hud/Implementation/Recursion/RecursionAnnotationView.xaml")]
        [InlineData("DebuggerShared/Visualizer/WatchTree/UI/SharedResources.xaml")]
        public void ViewBindsItsDataContextAndHandlers(string xaml)
        {
            Assert.Empty(XamlViewCheck.Problems(xaml));
        }

        /// <summary>
        /// WPF doesn't run here, so this follows the operator counter's code-behind as WPF calls it: a view's
        /// DataContextChanged comes before its children inherit the new DataContext, a child's own once it has it.
        /// The data-tip behavior reads its view model from the counter's DataContext when attached (OnAttached), so a new
        /// one is added for each part from the counter's DataContextChanged, and the previous one goes from the view's.
        /// </summary>
        [Fact]
        public void OperatorCounterGetsItsDataTipBehaviorOnceItHoldsThePart()
        {
            using (var module = ModuleDefinition.ReadModule(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DebuggerShared.dll")))
            {
                var view = module.GetType("DebuggerShared.Hud.Implementation.FluentAnalysis.FluentExpressionPartView");
                // ldarg.0 [ldfld Counter] ldarg.0 ldftn handler newobj add_DataContextChanged: the element subscribed to and its handler.
                var subscribed = view.Methods.Single(m => m.IsConstructor).Body.Instructions
                    .Where(i => (i.Operand as MethodReference)?.Name == "add_DataContextChanged")
                    .ToDictionary(i => ((MethodReference)i.Previous.Previous.Operand).Name, i => (i.Previous.Previous.Previous.Previous.Operand as FieldReference)?.Name ?? "view");
                string Handler(string calledMethod) => subscribed.Keys.Single(handler => view.Methods.Single(m => m.Name == handler).Body.Instructions
                    .Any(i => (i.OpCode == OpCodes.Newobj || i.OpCode == OpCodes.Callvirt) && (i.Operand as MethodReference)?.FullName.Contains(calledMethod) == true));

                Assert.Equal("Counter", subscribed[Handler("FluentPartDataTipScrubbingBehavior::.ctor")]);
                Assert.Equal("view", subscribed[Handler("ScrubbingBehavior::Dispose")]);
            }
        }
    }
}
