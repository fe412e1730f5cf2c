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
            var classDeclaration = node.AncestorsAndSelf().OfType<ClassDeclarationSyntax>().First();
            var newClass = classDeclaration.WithMembers(classDeclaration.Members.Insert(0, (MemberDeclarationSyntax)member));
            var newTree = node.SyntaxTree.ReplaceNode(classDeclaration, ref newClass);
            member = newClass.Members[0];
            return newTree;
        }

        /// <summary>
        /// A name that is a reserved C# keyword, so code that names it needs the @ prefix.
        /// </summary>
        public static bool IsCSharpKeyword(this SyntaxToken token) => SyntaxFacts.GetKeywordKind(token.ValueText) != SyntaxKind.None;

        /// <summary>
        /// An expression whose type is IQueryable or implements it.
        /// </summary>
        public static bool IsIQueryableType(this SyntaxNode node, SemanticModel semanticModel)
        {
            var type = semanticModel.GetTypeInfo(node).Type;
            return type.Is(typeof(IQueryable)) || type.ImplementsInterface(typeof(IQueryable));
        }

        /// <summary>
        /// A call of one of the System.Linq.Queryable operators.
        /// </summary>
        public static bool IsIQueryableInvocationExpression(this SyntaxNode node, SemanticModel semanticModel) =>
            node is InvocationExpressionSyntax invocation &&
            (semanticModel.GetSymbolInfo(invocation).Symbol as IMethodSymbol)?.IsIQueryableMethod() == true;

        /// <summary>
        /// The type of a local, parameter, field or property, or the symbol itself when it is a type.
        /// </summary>
        public static ITypeSymbol GetTypeSymbol(this ISymbol symbol)
        {
            switch (symbol)
            {
                case ILocalSymbol local: return local.Type;
                case IParameterSymbol parameter: return parameter.Type;
                case IFieldSymbol field: return field.Type;
                case IPropertySymbol property: return property.Type;
                default: return symbol as ITypeSymbol;
            }
        }
    }
}
