using System.Linq;
using System.Runtime.Serialization;
using DebuggerShared;
using DebuggerShared.Visualizer.ForEach;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Xunit;

namespace Tests.WatchTree
{
    /// <summary>
    /// Values and commands of the watch tree: a value the debugger shows in hex, and the "Run to item" check.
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
    }
}
