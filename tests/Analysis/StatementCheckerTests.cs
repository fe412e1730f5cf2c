/*
 * Compiles one async method that holds one statement per refusal rule, then asks each statement
 * checker whether it supports those statements. The Simplify checker accepts the plain arithmetic
 * and refuses every other statement, with a reason that contains a keyword for the rule that was
 * broken. The Precognition checker accepts the nullable and expression-tree cases, which Simplify
 * refuses, and still refuses nested assignments. Each test compiles its own tree.
 */
using System.Linq;
using DebuggerShared.Helpers.Simplify;
using DebuggerShared.Hud.Implementation.Precognition;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Xunit;

namespace Tests.Analysis
{
    /// <summary>
    /// Before a statement is simplified or predicted, the checkers decide whether its values can
    /// be worked out; each refusal names its reason.
    /// </summary>
    public class StatementCheckerTests
    {
        /// <summary>
        /// Every statement after plain breaks one Simplify rule. In order, they are: an extern
        /// DllImport call, ref arguments, a chained assignment, an await, lifted arithmetic on a
        /// nullable, a dynamic member access, and a lambda passed to IQueryable.Where, which
        /// becomes an expression tree.
        /// </summary>
        const string Code = @"
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
class C
{
    [DllImport(""user32.dll"")] static extern int GetTickCount();
    static void Swap(ref int a, ref int b) { }
    async Task M(int x, int y, int? n, dynamic d, int[] items)
    {
        var plain = x + y * 2;
        var tick = GetTickCount();
        Swap(ref x, ref x);
        x = y = 3;
        await Task.Delay(x);
        var nullable = n + 1;
        var dyn = d.Foo;
        var query = items.AsQueryable().Where(i => i > x);
    }
}";

        static (SemanticModel model, SyntaxNode root) Compile()
        {
            var tree = CSharpSyntaxTree.ParseText(Code);
            // Besides the core library, the compilation references the assemblies that hold
            // Enumerable and the runtime binder. AsQueryable/Where and dynamic need these to bind.
            var compilation = CSharpCompilation.Create("T", new[] { tree }, new[]
            {
                MetadataReference.CreateFromFile(typeof(object).Assembly.Location),
                MetadataReference.CreateFromFile(typeof(Enumerable).Assembly.Location),
                MetadataReference.CreateFromFile(typeof(Microsoft.CSharp.RuntimeBinder.Binder).Assembly.Location),
            });
            return (compilation.GetSemanticModel(tree), tree.GetRoot());
        }

        /// <summary>
        /// Returns the first statement that is not a block and whose text starts with the prefix;
        /// for example, "await" matches "await Task.Delay(x);".
        /// </summary>
        static SyntaxNode Statement(SyntaxNode root, string startsWith) =>
            root.DescendantNodes().OfType<StatementSyntax>().Where(s => !(s is BlockSyntax)).First(s => s.ToString().StartsWith(startsWith));

        [Fact]
        public void Simplify_refuses_each_unsupported_statement_with_its_reason()
        {
            var (model, root) = Compile();
            var checker = new SimplifyStatementChecker(model);

            // A supported statement leaves its reason as null.
            Assert.True(checker.IsSupported(Statement(root, "var plain"), out var none));
            Assert.Null(none);

            Assert.False(checker.IsSupported(Statement(root, "var tick"), out var reason));
            Assert.Contains("DllImport", reason);
            Assert.False(checker.IsSupported(Statement(root, "Swap("), out reason));
            Assert.Contains("ref parameter", reason);
            Assert.False(checker.IsSupported(Statement(root, "x = y"), out reason));
            // "x = y = 3;" has an assignment inside an assignment.
            Assert.Contains("Nested assignments", reason);
            Assert.False(checker.IsSupported(Statement(root, "await"), out reason));
            Assert.Contains("await", reason);
            Assert.False(checker.IsSupported(Statement(root, "var nullable"), out reason));
            Assert.Contains("nullable", reason);
            Assert.False(checker.IsSupported(Statement(root, "var dyn"), out reason));
            Assert.Contains("dynamic", reason);
            Assert.False(checker.IsSupported(Statement(root, "var query"), out reason));
            Assert.Contains("Expression Tree", reason);
        }

        [Fact]
        public void Precognition_checks_only_the_rules_it_needs()
        {
            var (model, root) = Compile();
            var checker = new PrecognitionStatementChecker(model);

            // Nullable arithmetic and expression trees are refused by Simplify but pass the
            // precognition check.
            Assert.True(checker.IsSupported(Statement(root, "var nullable"), out _));
            Assert.True(checker.IsSupported(Statement(root, "var query"), out _));
            Assert.False(checker.IsSupported(Statement(root, "x = y"), out var reason));
            Assert.Contains("Nested assignments", reason);
        }
    }
}
