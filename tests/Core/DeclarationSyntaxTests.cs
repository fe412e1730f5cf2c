using System.Linq;
using DebuggerShared.Roslyn;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Xunit;

namespace Tests.Core
{
    /// <summary>
    /// Syntax helpers the breakpoint locators, Show All Instances and the recursion-depth HUD rest on.
    /// </summary>
    public class DeclarationSyntaxTests
    {
        private const string Code = @"
namespace Outer.Inner
{
    namespace Deeper
    {
        class Holder<T>
        {
            class Nested
            {
                int Count { get { return 0; } set { } }
                int Depth(int n) { return n == 0 ? 0 : Depth(n - 1) + Depth(""x""); }
                int Depth(string s) { return s.Length; }
            }
        }
    }
}";

        private static readonly SyntaxTree Tree = CSharpSyntaxTree.ParseText(Code);

        [Fact]
        public void TheFullyQualifiedNameFindsTheTypeInTheCompilation()
        {
            var nested = Tree.GetRoot().DescendantNodes().OfType<ClassDeclarationSyntax>().Single(c => c.Identifier.Text == "Nested");
            var compilation = CSharpCompilation.Create("c", new[] { Tree }, new[] { MetadataReference.CreateFromFile(typeof(object).Assembly.Location) });

            var name = nested.GetFullyQualifiedName();

            Assert.Equal("Outer.Inner.Deeper.Holder`1+Nested", name);
            Assert.Equal("Nested", compilation.GetTypeByMetadataName(name)?.Name);
        }

        [Fact]
        public void OnlyCallsToTheMethodItselfAreRecursive()
        {
            var compilation = CSharpCompilation.Create("c", new[] { Tree }, new[] { MetadataReference.CreateFromFile(typeof(object).Assembly.Location) });
            var model = compilation.GetSemanticModel(Tree);
            var methods = Tree.GetRoot().DescendantNodes().OfType<MethodDeclarationSyntax>().ToList();

            var recursive = model.GetRecursiveCallInvocations(methods[0]).Select(i => i.ToString());

            Assert.Equal(new[] { "Depth(n - 1)" }, recursive);
            Assert.Empty(model.GetRecursiveCallInvocations(methods[1]));
            Assert.Empty(model.GetRecursiveCallInvocations(null));
        }

        [Fact]
        public void TheSetterIsTheSetAccessor()
        {
            var property = Tree.GetRoot().DescendantNodes().OfType<PropertyDeclarationSyntax>().Single();

            Assert.Equal(SyntaxKind.SetAccessorDeclaration, property.GetSetter().Kind());
        }
    }
}
