using System.Reflection;
using DebuggerShared;
using DebuggerShared.Commands.Context;
using DebuggerShared.Commands.Export;
using DebuggerShared.Helpers.JsonSerializedDebugValues;
using DebuggerShared.Package;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using DebuggerShared.Visualizer.Factory;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using ProfilingServerShared;
using Tests.WatchTree;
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

        /// <summary>
        /// Export as C# writes a LINQ iterator as an array of its items (new[] { ... }); an empty one, whose
        /// items give no type to the array, as an empty array of the iterator's item type. (The iterator's
        /// type is declared here as the runtime's System.Linq.Enumerable nests it. The expression is read before it
        /// is formatted: Roslyn's formatting workspace does not load here.)
        /// </summary>
        [Fact]
        public void Export_as_CSharp_writes_an_empty_linq_iterator_as_an_empty_array()
        {
            const string code = "namespace System.Linq { public static class Enumerable { public abstract class WhereIterator<T> : System.Collections.Generic.IEnumerable<T> { " +
                                "public abstract System.Collections.Generic.IEnumerator<T> GetEnumerator(); System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator(); } } } " +
                                "class C { void M() { } }";
            SpecialRowNames.SetAsThePackageDoes();
            var tree = CSharpSyntaxTree.ParseText(code);
            var model = CSharpCompilation.Create("T", new[] { tree }, new[] { MetadataReference.CreateFromFile(typeof(object).Assembly.Location) }).GetSemanticModel(tree);
            VisualizerShared.TypeFinder = new StubTypeFinder(model, code.IndexOf("{ }") + 1);
            var query = new DebugValue(new JsonDebugProperty("query", "{System.Linq.Enumerable.WhereIterator<int>}",
                "System.Collections.Generic.IEnumerable<int> {System.Linq.Enumerable.WhereIterator<int>}", "query", "0"), true);

            var creation = (SyntaxNode)typeof(CSharpExporter).GetMethod("CreateObjectCreationSyntaxFromValue", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(new CSharpExporter(), new object[] { query, true });

            Assert.Equal("new int[0]", creation.NormalizeWhitespace().ToFullString());
        }
    }
}
