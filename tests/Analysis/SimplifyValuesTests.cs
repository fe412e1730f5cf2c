/*
 * Checks the values that Simplify works out for the parts of a statement, using the visitor from
 * the VS15 language service. Each test picks a declaration from the sample method, binds the
 * values that named variables held before the step, runs the visitor, and reads back the
 * expression values and the nodes marked as unevaluated. The conditional and short-circuit cases
 * confirm that the operand not taken gets no value. The last test checks two syntax extension
 * helpers on separate trees.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DebuggerShared.Helpers;
using DebuggerShared.Helpers.Simplify;
using DebuggerShared.Package;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using DebuggerShared.Visualizer;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using ProfilingServerShared;
using SafeDebuggerShared.Helpers;
using SolvaVex.VisualStudio15;
using Xunit;

namespace Tests.Analysis
{
    /// <summary>
    /// Simplify shows a statement with every part's value: the visitor the Visual Studio 15 language
    /// service hands out works the parts out from the variables' values before the step, and marks
    /// the parts that don't run.
    /// </summary>
    public class SimplifyValuesTests
    {
        /// <summary>
        /// The factory and the language service it hands out are static, so all tests share them.
        /// </summary>
        private static readonly LanguageServiceVersionFactoryVS15 Factory = new LanguageServiceVersionFactoryVS15();
        private static readonly ILanguageServiceVersionSpecific Language = (ILanguageServiceVersionSpecific)Factory.GetOrCreate();

        /// <summary>
        /// The model and root of the sample, rebuilt for each test.
        /// </summary>
        private readonly SemanticModel _model;
        private readonly SyntaxNode _root;

        public SimplifyValuesTests()
        {
            var tree = CSharpSyntaxTree.ParseText(@"
class C
{
    void M(bool ready, bool done, string first, string second, string fallback)
    {
        var pick = ready ? first : second;
        var ok = ready || done;
        var both = ready && done;
        var name = first ?? fallback;
    }
}");
            var compilation = CSharpCompilation.Create("T", new[] { tree },
                new[] { MetadataReference.CreateFromFile(typeof(object).Assembly.Location) });
            _model = compilation.GetSemanticModel(tree);
            _root = tree.GetRoot();
            // Sets the static TypeFinder at the offset of "var pick", a position inside M.
            VisualizerShared.TypeFinder = new StubTypeFinder(_model, _root.ToString().IndexOf("var pick"));
        }

        /// <summary>
        /// Takes the first local declaration whose text starts with the given prefix; for example,
        /// "var ok" matches "var ok = ready || done;". The value pairs stand for each variable's
        /// value before the step.
        /// </summary>
        private StatementVisualizationResult Simplify(string statement, params (string name, IDataValue value)[] before)
        {
            var node = _root.DescendantNodes().OfType<LocalDeclarationStatementSyntax>().First(s => s.ToString().StartsWith(statement));
            // Each value is bound by name, through ExpressionWithValue.Create.
            var values = before.Select(v => ExpressionWithValue.Create(v.name, v.value)).ToList();
            // The binder gets the statement, the values from before the step, and an empty second
            // list.
            var binder = new ExpressionValueBinder(node, values, new List<ExpressionWithValue>());
            // The side-effect analyzer gets the factory, and null for the two other arguments.
            var sideEffects = new SideEffectAnalyzer(null, Factory, null);
            // The visitor runs without cancellation, and with null for the arguments these cases
            // don't use.
            return Language.CreateSimplifyFindExpressionValuesVisitor(CancellationToken.None, _model, null, binder, null, sideEffects).FindValues(node);
        }

        /// <summary>
        /// Returns the primitive value of the one expression whose text matches, or null if none
        /// does. Two matches would make SingleOrDefault throw.
        /// </summary>
        private static object ValueOf(StatementVisualizationResult result, string expression) =>
            result.ExpressionValues.SingleOrDefault(ev => ev.Expression.ToString() == expression)?.Value.PrimitiveValue;

        /// <summary>
        /// Gives the text of each node that the visitor marked as not run.
        /// </summary>
        private static string[] Unevaluated(StatementVisualizationResult result) =>
            result.UnevaluatedNodes.Select(n => n.ToString()).ToArray();

        [Fact]
        public void Each_part_of_a_conditional_gets_its_value_and_the_branch_not_taken_is_marked()
        {
            var result = Simplify("var pick", ("ready", Known.Of(true)), ("first", Known.Of("a")), ("second", Known.Of("b")));

            Assert.Equal(true, ValueOf(result, "ready"));
            Assert.Equal("a", ValueOf(result, "first"));
            Assert.Equal("a", ValueOf(result, "ready ? first : second"));
            // ready is true, so second is never evaluated and gets no value.
            Assert.Null(ValueOf(result, "second"));
            Assert.Equal(new[] { "second" }, Unevaluated(result));
        }

        [Fact]
        public void The_left_side_of_or_and_and_coalesce_decides_and_the_right_side_is_skipped()
        {
            var or = Simplify("var ok", ("ready", Known.Of(true)), ("done", Known.Of(false)));
            // ready being true decides the ||, so done is skipped.
            Assert.Equal(new[] { "done" }, Unevaluated(or));
            Assert.Equal(true, ValueOf(or, "ready || done"));

            var and = Simplify("var both", ("ready", Known.Of(false)), ("done", Known.Of(true)));
            // ready being false decides the &&, so done is skipped.
            Assert.Equal(new[] { "done" }, Unevaluated(and));
            Assert.Equal(false, ValueOf(and, "ready && done"));

            var coalesce = Simplify("var name", ("first", Known.Of("a")), ("fallback", Known.Of("z")));
            // first is the non-null "a", so the fallback is never evaluated.
            Assert.Equal(new[] { "fallback" }, Unevaluated(coalesce));
            Assert.Equal("a", ValueOf(coalesce, "first ?? fallback"));
        }

        [Fact]
        public void An_orderby_clause_highlights_its_whole_ordering_and_a_node_at_column_zero_begins_its_line()
        {
            var query = CSharpSyntaxTree.ParseText("class Q { object M(int[] a) => from n in a orderby n select n; }").GetRoot();
            var orderBy = query.DescendantNodes().OfType<OrderByClauseSyntax>().Single();
            // The span covers only the ordering "n", not the orderby keyword.
            var span = Microsoft.CodeAnalysis.CSharp.Extensions.SyntaxNodeExtensions.GetSpanForExpression(orderBy);
            Assert.Equal("n", query.ToFullString().Substring(span.Start, span.Length));

            // "int f;" follows a line break, so it starts at column zero.
            var field = CSharpSyntaxTree.ParseText("class Q\n{\nint f;\n}").GetRoot().DescendantNodes().OfType<FieldDeclarationSyntax>().Single();
            Assert.True(Microsoft.CodeAnalysis.CSharp.Extensions.SyntaxNodeExtensions.IsAtBeginningOfLine(field));
        }
    }
}
