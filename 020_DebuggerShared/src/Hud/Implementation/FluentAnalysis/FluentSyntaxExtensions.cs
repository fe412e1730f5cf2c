using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace DebuggerShared.Roslyn
{
    /// <summary>
    /// Syntax helpers of the LINQ analysis.
    /// </summary>
    public static class FluentSyntaxExtensions
    {
        /// <summary>
        /// A query expression (from ... select), also in parentheses.
        /// </summary>
        public static bool IsQueryComprehensionSyntax(this SyntaxNode node) => node.UnwrapParenthesis() is QueryExpressionSyntax;

        /// <summary>
        /// The first node under root (or root itself) that is equivalent to the given one, as when the same code sits in
        /// another version of the tree.
        /// </summary>
        public static SyntaxNode FindEquivalentNodesInDescendantsOrSelf(this SyntaxNode root, SyntaxNode node) =>
            root.DescendantNodesAndSelf().FirstOrDefault(n => SyntaxFactory.AreEquivalent(n, node));

        /// <summary>
        /// Puts member first in the class that holds node; returns the new tree, member becoming the inserted node.
        /// </summary>
        public static SyntaxTree InsertAtBeginningOfClass(this SyntaxNode node, ref SyntaxNode member)
        {
            var annotation = new SyntaxAnnotation();
            var classDeclaration = node.AncestorsAndSelf().OfType<ClassDeclarationSyntax>().First();
            var newClass = classDeclaration.WithMembers(classDeclaration.Members.Insert(0, (MemberDeclarationSyntax)member.WithAdditionalAnnotations(annotation)));
            var tree = node.SyntaxTree;
            var newRoot = tree.GetRoot().ReplaceNode(classDeclaration, newClass);
            var newTree = tree.WithRootAndOptions(newRoot, tree.Options);
            member = newTree.GetRoot().GetAnnotatedNodes(annotation).Single();
            return newTree;
        }

        /// <summary>
        /// <see cref="RoslynSyntaxExtensions.UpdateCompilation(SyntaxTree, SyntaxTree, ref Compilation)"/>, where a tree of
        /// generated code can leave the file of the tree it was made from.
        /// </summary>
        public static SyntaxTree UpdateCompilation(this SyntaxTree newTree, SyntaxTree oldTree, ref Compilation compilation, bool keepFilePath)
        {
            if (keepFilePath)
            {
                return newTree.UpdateCompilation(oldTree, ref compilation);
            }

            var tree = newTree.WithRootAndOptions(newTree.GetRoot(), oldTree.Options);
            compilation = compilation.ReplaceSyntaxTree(oldTree, tree);
            return tree;
        }
    }
}
