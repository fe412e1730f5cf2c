using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml.Linq;
using DebuggerShared;
using DebuggerShared.Commands.Watch;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.DumpHeapVisualizer;
using DebuggerShared.Visualizer.Factory;
using DebuggerShared.Visualizer.ForEach;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Tests.Views;
using Xunit;

namespace Tests.WatchTree
{
    /// <summary>
    /// Values and commands of the watch tree: a value the debugger shows in hex, the "Run to item" check, and a
    /// row's pin button.
    /// </summary>
    public class WatchValueTests
    {
        /// <summary>
        /// DebugValue.PrimitiveValue hands the text the debugger shows to this reader. (DebugValue itself can't
        /// load under mono: its debug property's interface names a WPF Image.)
        /// </summary>
        [Fact]
        public void A_value_shown_in_hex_is_read_as_the_types_bit_pattern()
        {
            Assert.Equal(-1, DebuggerNameAndValueStringParser.ConvertTo(typeof(int), "0xffffffff"));
            Assert.Equal(uint.MaxValue, DebuggerNameAndValueStringParser.ConvertTo(typeof(uint), "0xffffffff"));
        }

        /// <summary>
        /// A row's pin button hands its row to the tree's PinOrUnpinWatchCommand (the one caller of
        /// PinnedVisualizationController.AddValue) in the context type the command takes, so the command can run on
        /// the row and pin its value. Read from the watch control's markup against the built types: the command
        /// itself can't run under mono, since it pins only a DebugValue (CanExecute tests for one, ExecuteImpl casts
        /// the root value to one) and no DebugValue loads there (TypeLoadException: its GetGlyph returns a WPF Image,
        /// and mono has no PresentationFramework); AddValue then evaluates the value again through Visual Studio's
        /// debugger and opens a WPF window.
        /// </summary>
        [Fact]
        public void A_rows_pin_button_hands_the_row_to_the_trees_pin_command()
        {
            var pinButton = XamlViewCheck.BoundTypes("DebuggerShared/Visualizer/WatchTree/UI/fluentgenericwatchcontrol.xaml")
                                         .Single(bound => bound.TryGetValue("Command", out var command) && command.FullName == typeof(PinOrUnpinWatchCommand).FullName);

            Assert.Equal(typeof(WatchContextData).FullName, pinButton["CommandParameter"].FullName);
        }

        [Fact]
        public void Run_to_item_is_offered_only_for_an_item_not_yet_reached()
        {
            var loop = CSharpSyntaxTree.ParseText("class C { void M(int[] items) { foreach (var item in items) { } } }")
                                       .GetRoot().DescendantNodes().OfType<ForEachStatementSyntax>().Single();
            var atThirdItem = (ForeachStatementData)FormatterServices.GetUninitializedObject(typeof(ForeachStatementData));
            atThirdItem.ForeachStatement = loop;
            atThirdItem.CurrentIteration = 2;
            var controller = (SkipToIterationController)FormatterServices.GetUninitializedObject(typeof(SkipToIterationController));

            Assert.False(controller.CanSkipToIteration(atThirdItem, 1));
            Assert.True(controller.CanSkipToIteration(atThirdItem, 5));
        }

        /// <summary>
        /// ValuePresentationData adds ForeseeMenuFactory's "Run to item" to a node's menu when its tree's context
        /// is Foresee; the ForEach window shows ForEachStatementDataView's tree in the control its view's
        /// WatchTree template makes, whose ContextType becomes the tree's context. (The tree, its menus and
        /// ForEachControl need WPF, which mono lacks: the view's markup is read.)
        /// </summary>
        [Fact]
        public void The_ForEach_windows_tree_keeps_the_Foresee_context_that_offers_Run_to_item()
        {
            var view = XDocument.Load(Path.Combine(Tests.Views.XamlViewCheck.RepoRoot(), "DebuggerShared/Visualizer/ForEach/Control/ForEachControl.xaml"));
            var treeControl = view.Descendants().Single(e => e.Name.LocalName == "GenericWatchControl" && (string)e.Parent.Attribute("DataType") == "{x:Type model:WatchTree}");

            Assert.Equal(SolvaVexContext.Foresee, (SolvaVexContext)Enum.Parse(typeof(SolvaVexContext), (string)treeControl.Attribute("ContextType") ?? "UnknownContext"));
        }

        /// <summary>
        /// Show All Instances names the type the user typed as the heap reader reads it (ShowAllInstancesOrchestrator
        /// asks the type finder at the break, then WinDbgHelper): an array type argument is its element type's name
        /// with the array's brackets, in its element type's assembly.
        /// </summary>
        [Fact]
        public void Show_all_instances_names_a_list_of_int_arrays_for_the_heap_reader()
        {
            const string code = "class C { void M() { } }";
            var tree = CSharpSyntaxTree.ParseText(code);
            var model = CSharpCompilation.Create("T", new[] { tree }, new[] { MetadataReference.CreateFromFile(typeof(object).Assembly.Location) }).GetSemanticModel(tree);
            var type = new StubTypeFinder(model, code.IndexOf("{ }") + 1).GetTypeInfo("System.Collections.Generic.List<int[]>").Symbol;

            Assert.Equal("System.Collections.Generic.List`1[[System.Int32[], mscorlib]]", WinDbgHelper.ToWinDbgTypeName(type));
        }

        /// <summary>
        /// "Run to item" stops the run at each break that leaves the loop; a break out of a while loop in the body
        /// leaves only that while loop, so the run goes on past it.
        /// </summary>
        [Fact]
        public void Run_to_item_stops_at_a_break_out_of_the_loop_but_not_at_one_out_of_a_nested_while()
        {
            var loop = CSharpSyntaxTree.ParseText("class C { void M(int[] items) { foreach (var item in items) { while (item > 0) { break; } if (item > 2) break; } } }")
                                       .GetRoot().DescendantNodes().OfType<ForEachStatementSyntax>().Single();
            var isBreakOrReturn = typeof(SkipToIterationController).GetMethod("IsBreakOrReturn", BindingFlags.NonPublic | BindingFlags.Static);

            var stops = loop.DescendantNodesAndSelf().Where(n => (bool)isBreakOrReturn.Invoke(null, new object[] { n, loop })).ToList();

            Assert.Equal(new[] { "if (item > 2) break;" }, stops.Select(n => n.Parent.ToString()));
        }

        /// <summary>
        /// A loop inside a try with a finally clause: leaving the loop through the finally path stops the run at
        /// the finally block, not at the try block's start, which lies before the loop.
        /// </summary>
        [Fact]
        public void Run_to_item_stops_at_the_finally_block_around_the_loop()
        {
            var tryStatement = CSharpSyntaxTree.ParseText("class C { void M(int[] items) { try { foreach (var item in items) { } } finally { M(null); } } }")
                                               .GetRoot().DescendantNodes().OfType<TryStatementSyntax>().Single();
            var loop = tryStatement.DescendantNodes().OfType<ForEachStatementSyntax>().Single();

            var stops = (IEnumerable<SyntaxNode>)typeof(SkipToIterationController).GetMethod("GetSurroundingCatchFinallyBlocks", BindingFlags.NonPublic | BindingFlags.Static)
                                                                                 .Invoke(null, new object[] { loop });

            Assert.Equal(new SyntaxNode[] { tryStatement.Finally.Block }, stops);
        }
    }
}
