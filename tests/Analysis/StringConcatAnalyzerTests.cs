/*
 * Checks StringConcatAnalyzer on the sample's declarations and on one compound assignment. It
 * covers three things: whether an addition counts as a string concatenation, the flat list of
 * operands it gives, and whether a string.Concat call is reported. Each test parses and compiles
 * the sample again and looks up the initializer of a named variable.
 */
using System.Linq;
using DebuggerShared.Helpers.Simplify;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Xunit;

namespace Tests.Analysis
{
    /// <summary>
    /// Simplify values a string concatenation part by part: the analyzer decides which additions
    /// make a string and flattens them into the operands the visitor evaluates.
    /// </summary>
    public class StringConcatAnalyzerTests
    {
        /// <summary>
        /// a starts with a string; b adds ints before its string; c uses only a const and a
        /// literal; d uses only ints; and "s += name" is a compound assignment.
        /// </summary>
        const string Code = @"
class C
{
    const string Prefix = ""p"";
    void M(string name, int count, string s)
    {
        var a = ""x"" + name + count;
        var b = 1 + 2 + ""x"";
        var c = Prefix + ""b"";
        var d = count + 1;
        s += name;
    }
}";

        /// <summary>
        /// Binds the analyzer to the semantic model of a freshly compiled sample.
        /// </summary>
        static (StringConcatAnalyzer analyzer, SyntaxTree tree) Analyze()
        {
            var tree = CSharpSyntaxTree.ParseText(Code);
            var compilation = CSharpCompilation.Create("T", new[] { tree },
                new[] { MetadataReference.CreateFromFile(typeof(object).Assembly.Location) });
            return (new StringConcatAnalyzer(compilation.GetSemanticModel(tree)), tree);
        }

        /// <summary>
        /// Returns the expression to the right of "=" in the declarator with the given name.
        /// </summary>
        static ExpressionSyntax Initializer(SyntaxTree tree, string variable) =>
            tree.GetRoot().DescendantNodes().OfType<VariableDeclaratorSyntax>().Single(v => v.Identifier.Text == variable).Initializer.Value;

        [Fact]
        public void A_string_sum_is_flattened_into_its_operands_in_source_order()
        {
            var (analyzer, tree) = Analyze();

            Assert.True(analyzer.IsStringConcatenation(Initializer(tree, "a"), out var isCall, out var operands));
            // The operands are flattened left to right: "x", then name, then count.
            Assert.Equal(new[] { "\"x\"", "name", "count" }, operands.Select(o => o.ToString()));
            Assert.True(isCall);
        }

        [Fact]
        public void Int_additions_inside_a_string_sum_stay_whole_and_ints_alone_are_no_concatenation()
        {
            var (analyzer, tree) = Analyze();

            Assert.True(analyzer.IsStringConcatenation(Initializer(tree, "b"), out _, out var operands));
            // 1 + 2 is added as ints before any string joins in, so it stays one operand.
            Assert.Equal(new[] { "1 + 2", "\"x\"" }, operands.Select(o => o.ToString()));
            Assert.False(analyzer.IsStringConcatenation(Initializer(tree, "d"), out _, out var none));
            // Even when it returns false, the analyzer hands back an empty operand list, not null.
            Assert.Empty(none);
        }

        [Fact]
        public void Literals_and_consts_alone_need_no_string_Concat_call_and_compound_assignment_counts()
        {
            var (analyzer, tree) = Analyze();

            Assert.True(analyzer.IsStringConcatenation(Initializer(tree, "c"), out var isCall, out _));
            // A const plus a literal is reported as needing no Concat call.
            Assert.False(isCall);

            var compound = tree.GetRoot().DescendantNodes().OfType<AssignmentExpressionSyntax>().Single();
            // "s += name" counts as a concatenation, with the operands s and name, and it needs a
            // Concat call.
            Assert.True(analyzer.IsStringConcatenation(compound, out var compoundIsCall, out var operands));
            Assert.Equal(new[] { "s", "name" }, operands.Select(o => o.ToString()));
            Assert.True(compoundIsCall);
        }
    }
}
