/*
 * Parses a small user program, binds it against the core library and the assembly holding
 * Enumerable, and checks what the finder returns for each local declaration. It should return only
 * the outermost LINQ expression: the whole method chain, the parenthesized query together with its
 * trailing Count call, and nothing for a statement without queries.
 */
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SolvaVex.DebuggerShared.Pro.Visualizer.FluentAnalysis;
using Xunit;

namespace Tests.FluentAnalysis
{
    /// <summary>
    /// The orchestrator's first step at a break: the queries of the statement, each taken whole, and none that only
    /// stands inside another one's lambda.
    /// </summary>
    public class TopMostLinqExpressionFinderTests
    {
        /// <summary>
        /// The first two statements each nest a query inside a lambda (Any, Select), so the finder
        /// must skip the inner one; the third makes no LINQ call.
        /// </summary>
        const string UserCode = @"
using System.Linq;
static class Numbers
{
    static void Run(int[] numbers, string[] names)
    {
        var chain = numbers.Where(n => names.Any(s => s.Length == n)).Select(n => n * 2).ToList();
        var query = (from n in numbers where names.Select(s => s.Length).Contains(n) select n).Count();
        var plain = string.Join("","", names);
    }
}";

        [Fact]
        public void FindsEachQueryOfTheStatementWholeAndNotTheOnesInsideItsLambdas()
        {
            var tree = CSharpSyntaxTree.ParseText(UserCode);
            // Referencing Enumerable's assembly lets the semantic model bind Where, Select and Any
            // as extension methods.
            var compilation = CSharpCompilation.Create("User", new[] { tree },
                new[] { MetadataReference.CreateFromFile(typeof(object).Assembly.Location), MetadataReference.CreateFromFile(typeof(Enumerable).Assembly.Location) },
                new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
            var model = compilation.GetSemanticModel(tree);
            // Statements come in source order: 0 is chain, 1 is query, 2 is plain.
            var statements = tree.GetRoot().DescendantNodes().OfType<LocalDeclarationStatementSyntax>().ToArray();
            var finder = new TopMostLinqExpressionFinder();

            var chain = finder.FindTopMostLinqExpressions(statements[0], model).Single();
            Assert.Equal("numbers.Where(n => names.Any(s => s.Length == n)).Select(n => n * 2).ToList()", chain.ToString());

            var query = finder.FindTopMostLinqExpressions(statements[1], model).Single();
            Assert.StartsWith("(from n in numbers", query.ToString());
            Assert.EndsWith(".Count()", query.ToString());

            Assert.Empty(finder.FindTopMostLinqExpressions(statements[2], model));
        }
    }
}
