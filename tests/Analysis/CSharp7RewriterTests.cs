/*
 * Each test parses a small C# source with Roslyn, compiles it against the core library alone, and
 * builds a rewriter from that compilation's semantic model through the VS15 language service. It
 * then feeds the rewriter the condition of an if statement and checks three things: the rewritten
 * text, how rewritten nodes map back to the original nodes, and whether a rewrite is reported as
 * needed.
 */
using System.Linq;
using DebuggerShared.Services;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SolvaVex.VisualStudio15;
using Xunit;

namespace Tests.Analysis
{
    /// <summary>
    /// From Visual Studio 2017 on, statements with C# 7 patterns are rewritten before their values are
    /// worked out: a type pattern becomes an is-check and its variable a cast of the tested
    /// expression, and each rewritten node leads back to the code the user wrote.
    /// </summary>
    public class CSharp7RewriterTests
    {
        /// <summary>
        /// The language service is made once and shared by every test, but each test builds its own
        /// rewriter from its own semantic model.
        /// </summary>
        private static readonly ILanguageServiceVersionSpecific Language =
            (ILanguageServiceVersionSpecific)new LanguageServiceVersionFactoryVS15().GetOrCreate();

        private static (SemanticModel model, IfStatementSyntax[] ifs) Compile()
        {
            var tree = CSharpSyntaxTree.ParseText(@"
enum Color { Red, Green }
class Shape { }
class Circle : Shape { public double Radius; }
class C
{
    void M(Shape shape, Color color, int x)
    {
        if (shape is Circle c && c.Radius > 2) { }
        if (color is Color.Red) { }
        if (x > 2) { }
    }
}");
            // The core library alone covers the types the sample uses: enum, class and double.
            var compilation = CSharpCompilation.Create("T", new[] { tree },
                new[] { MetadataReference.CreateFromFile(typeof(object).Assembly.Location) });
            // The if statements come back in source order: index 0 is the type pattern, 1 the
            // enum-member is-check and 2 the plain comparison, and the tests rely on this order.
            return (compilation.GetSemanticModel(tree), tree.GetRoot().DescendantNodes().OfType<IfStatementSyntax>().ToArray());
        }

        [Fact]
        public void A_type_pattern_becomes_an_is_check_and_its_variable_a_cast_leading_back_to_the_source()
        {
            var (model, ifs) = Compile();
            var rewriter = Language.CreatePreFindExpressionValuesVisitorRewriter(model);

            var rewritten = rewriter.Visit(ifs[0].Condition);

            // The variable c disappears from the result: the pattern "shape is Circle c" becomes
            // "shape is Circle", and the use "c.Radius" becomes "((Circle)shape).Radius".
            Assert.Equal("shape is Circle && ((Circle)shape).Radius > 2", rewritten.NormalizeWhitespace().ToString());
            var isCheck = rewritten.DescendantNodes().OfType<BinaryExpressionSyntax>().Single(b => b.IsKind(SyntaxKind.IsExpression));
            Assert.Equal("shape is Circle c", rewriter.GetOriginalNode(isCheck).ToString());
            var castOperand = rewritten.DescendantNodes().OfType<CastExpressionSyntax>().Single().Expression;
            // The operand of the cast is a new node, yet it maps back to the variable c that it
            // stands in for.
            Assert.Equal("c", rewriter.GetOriginalNode(castOperand).ToString());
            // The cast is the one and only node the rewriter lists as generated by the rewrite.
            Assert.Equal(new[] { "(Circle)shape" }, rewriter.IgnoredSyntaxRewritingGeneratedNodes.Select(n => n.NormalizeWhitespace().ToString()));
        }

        [Fact]
        public void Only_patterns_and_enum_member_is_checks_need_the_rewrite()
        {
            var (model, ifs) = Compile();
            var rewriter = Language.CreatePreFindExpressionValuesVisitorRewriter(model);

            Assert.True(rewriter.RewriteIsNeeded(ifs[0].Condition));
            Assert.True(rewriter.RewriteIsNeeded(ifs[1].Condition));
            // "x > 2" contains neither a pattern nor an is-check, so no rewrite is reported.
            Assert.False(rewriter.RewriteIsNeeded(ifs[2].Condition));
        }

        [Fact]
        public void A_type_pattern_with_a_discard_becomes_an_is_check()
        {
            var tree = CSharpSyntaxTree.ParseText("class Shape { } class Circle : Shape { } class C { void M(Shape shape) { if (shape is Circle _ && shape != null) { } } }");
            var compilation = CSharpCompilation.Create("T", new[] { tree },
                new[] { MetadataReference.CreateFromFile(typeof(object).Assembly.Location) });
            var rewriter = Language.CreatePreFindExpressionValuesVisitorRewriter(compilation.GetSemanticModel(tree));

            var rewritten = rewriter.Visit(tree.GetRoot().DescendantNodes().OfType<IfStatementSyntax>().Single().Condition);

            // A discard declares no variable, so nothing is turned into a cast; only the "_"
            // designation is dropped from the pattern.
            Assert.Equal("shape is Circle && shape != null", rewritten.NormalizeWhitespace().ToString());
        }
    }
}
