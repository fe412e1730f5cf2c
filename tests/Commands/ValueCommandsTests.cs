using DebuggerShared.Commands.Context;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using DebuggerShared.Visualizer.Factory;
using ProfilingServerShared;
using Xunit;

namespace Tests.Commands
{
    /// <summary>
    /// The copy commands as the menus offer them on a value. (Copying the value itself renders it
    /// through the debugger, which isn't here.)
    /// </summary>
    public class ValueCommandsTests
    {
        private const string ProxiedItem = "(new System.Collections.Generic.Mscorlib_CollectionDebugView<int>(list)).Items[0]";

        private static ExpressionTextAndValue OnValue(string expressionText)
        {
            var value = new InvalidDataValue("[0]", "not evaluated", expressionText);
            return new ExpressionTextAndValue(SolvaVexContext.DataTip, value.DisplayName, expressionText, value);
        }

        private class CopyExpressionText : CopyExpressionContextCommand
        {
            public string Of(ExpressionTextAndValue context) => BuildString(context);
        }

        [Fact]
        public void Copy_expression_writes_it_as_the_user_writes_it()
        {
            Assert.Equal("list[0]", new CopyExpressionText().Of(OnValue(ProxiedItem)));
            Assert.Equal("this.Orders.Count", new CopyExpressionText().Of(OnValue("this.Orders.Count")));
        }

        [Fact]
        public void Copy_is_offered_only_on_a_value_with_an_expression()
        {
            Assert.True(new CopyContextCommand().CanExecute(OnValue("list")));
            Assert.False(new CopyContextCommand().CanExecute(OnValue(null)));
            Assert.False(new CopyValueContextCommand().CanExecute(new ExpressionTextAndValue(SolvaVexContext.DataTip, "x", "x", null)));
            Assert.False(new CopyContextCommand().CanExecute("not a value context"));
        }
    }
}
