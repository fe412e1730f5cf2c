/*
 * Small questions the analysis asks of Roslyn syntax and symbols: the text a debugger can evaluate
 * for a node (conditional access resolved), the receiver of a ?. binding, executable contexts and
 * their blocks, and what kind of method, property or type a symbol is.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Extensions;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Roslyn
{
    public static class RoslynSyntaxExtensions
    {
        /// <summary>
        /// The a?.b / a?[i] expression whose part after "?." holds this binding.
        /// </summary>
        public static ConditionalAccessExpressionSyntax AugmentConditional(this ElementBindingExpressionSyntax node)
        {
            return node.GetParentConditionalAccessExpression();
        }

        /// <summary>
        /// The node's text as the debugger can evaluate it: a part after "?." (.b, [i], .b.c) gets the
        /// receiver of its conditional in front, so .b inside a?.b becomes a.b.
        /// </summary>
        public static string AugmentToString(this SyntaxNode node)
        {
            var binding = node.DescendantNodesAndSelf()
                .FirstOrDefault(n => (n is MemberBindingExpressionSyntax || n is ElementBindingExpressionSyntax) && n.SpanStart == node.SpanStart);
            var conditional = binding?.GetParentConditionalAccessExpression();
            if (conditional == null)
            {
                return node.ToString();
            }
            return conditional.Expression.AugmentToString() + node.ToString();
        }

        /// <summary>
        /// The whole member access a name belongs to: Name in x.Name gives x.Name, Name in ?.Name
        /// gives .Name; any other node is its own complete expression.
        /// </summary>
        public static SyntaxNode GetCompleteExpression(this SyntaxNode node)
        {
            if (node.Parent is MemberAccessExpressionSyntax memberAccess && memberAccess.Name == node)
            {
                return memberAccess;
            }
            if (node.Parent is MemberBindingExpressionSyntax memberBinding && memberBinding.Name == node)
            {
                return memberBinding;
            }
            return node;
        }

        public static IEnumerable<SyntaxNode> DescendantAndSelfAtLocation(this SyntaxNode node, int position)
        {
            return node.DescendantNodesAndSelf(n => n.FullSpan.Contains(position)).Where(n => n.Span.Contains(position));
        }

        public static IEnumerable<T> DescendantAndSelfAtLocation<T>(this SyntaxNode node, int position) where T : SyntaxNode
        {
            return node.DescendantAndSelfAtLocation(position).OfType<T>();
        }

        /// <summary>
        /// The node at the span, looking only at code (a position in a comment gives the node holding it).
        /// </summary>
        public static SyntaxNode FindNodeWithoutTrivia(this SyntaxNode root, TextSpan span, bool getInnermostNodeForTie = true)
        {
            return root.FindNode(span, false, getInnermostNodeForTie);
        }

        public static bool IsAnonymousMethod(this SyntaxNode node)
        {
            return node is AnonymousFunctionExpressionSyntax;
        }

        public static bool IsKindOf(this SyntaxNode node, IEnumerable<SyntaxKind> kinds)
        {
            return node != null && kinds.Contains(node.Kind());
        }

        /// <summary>
        /// The node, as the given kind of node; null for a token or a node of another kind.
        /// </summary>
        public static T AsNode<T>(this SyntaxNodeOrToken nodeOrToken) where T : SyntaxNode
        {
            return nodeOrToken.AsNode() as T;
        }

        public static SyntaxNodeOrToken ToSyntaxNodeOrToken(this SyntaxNode node)
        {
            return node;
        }

        public static SyntaxNode UnwrapParenthesis(this SyntaxNode node)
        {
            while (node is ParenthesizedExpressionSyntax parenthesized)
            {
                node = parenthesized.Expression;
            }
            return node;
        }

        /// <summary>
        /// Puts newNode in the tree in place of oldNode; returns the new tree and sets newNode to the
        /// node as that tree holds it.
        /// </summary>
        public static SyntaxTree ReplaceNode<TNode>(this SyntaxTree tree, SyntaxNode oldNode, ref TNode newNode) where TNode : SyntaxNode
        {
            var annotation = new SyntaxAnnotation();
            var root = tree.GetRoot().ReplaceNode(oldNode, newNode.WithAdditionalAnnotations(annotation));
            var newTree = tree.WithRootAndOptions(root, tree.Options);
            newNode = (TNode)newTree.GetRoot().GetAnnotatedNodes(annotation).First();
            return newTree;
        }

        /// <summary>
        /// Puts a rewritten tree in the compilation in place of the one it was made from; returns
        /// the tree as the compilation now holds it. Without keepFilePath (a tree of generated code)
        /// the tree leaves the file of the tree it was made from.
        /// </summary>
        public static SyntaxTree UpdateCompilation(this SyntaxTree newTree, SyntaxTree oldTree, ref Compilation compilation, bool keepFilePath = true)
        {
            var tree = newTree.WithRootAndOptions(newTree.GetRoot(), oldTree.Options);
            if (keepFilePath)
            {
                tree = tree.WithFilePath(oldTree.FilePath);
            }
            compilation = compilation.ReplaceSyntaxTree(oldTree, tree);
            return tree;
        }

        /// <summary>
        /// A node whose code runs as one body: a method, constructor, operator, accessor, local
        /// function or lambda.
        /// </summary>
        public static bool IsExecutableContext(this SyntaxNode node)
        {
            return node is BaseMethodDeclarationSyntax
                   || node is AccessorDeclarationSyntax
                   || node is LocalFunctionStatementSyntax
                   || node is AnonymousFunctionExpressionSyntax;
        }

        /// <summary>
        /// The block that is the body of an executable context, or null when it has none (an
        /// expression body, an abstract member).
        /// </summary>
        public static BlockSyntax GetAssociatedBlock(this SyntaxNode node)
        {
            switch (node)
            {
                case BaseMethodDeclarationSyntax method:
                    return method.Body;
                case AccessorDeclarationSyntax accessor:
                    return accessor.Body;
                case LocalFunctionStatementSyntax localFunction:
                    return localFunction.Body;
                case AnonymousFunctionExpressionSyntax anonymousFunction:
                    return anonymousFunction.Body as BlockSyntax;
                default:
                    return null;
            }
        }

        public static SyntaxNode GetMostNestedExecutableContext(this SyntaxNode root, int position)
        {
            return root.DescendantAndSelfAtLocation(position).LastOrDefault(n => n.IsExecutableContext());
        }

        /// <summary>
        /// As GetMostNestedExecutableContext, past any lambda or anonymous method: the member or local
        /// function that has a declared symbol.
        /// </summary>
        public static SyntaxNode GetMostNestedNonAnonymousExecutableContext(this SyntaxNode root, int position)
        {
            return root.DescendantAndSelfAtLocation(position).LastOrDefault(n => n.IsExecutableContext() && !n.IsAnonymousMethod());
        }

        public static SpecialType[] ToListTo(this SpecialType first, SpecialType last)
        {
            return Enumerable.Range((int)first, last - first + 1).Select(t => (SpecialType)t).ToArray();
        }

        public static bool IsArrayLength(this ISymbol symbol)
        {
            return symbol is IPropertySymbol && symbol.Name == "Length"
                   && symbol.ContainingType?.SpecialType == SpecialType.System_Array;
        }

        public static bool IsArrayType(this ITypeSymbol type)
        {
            return type?.TypeKind == TypeKind.Array;
        }

        public static bool IsErrorType(this ITypeSymbol type)
        {
            return type?.TypeKind == TypeKind.Error;
        }

        /// <summary>
        /// A property whose getter and setter only read and write a field the compiler made for it.
        /// </summary>
        public static bool IsAutoProperty(this ISymbol symbol)
        {
            return symbol is IPropertySymbol property
                   && property.ContainingType.GetMembers().OfType<IFieldSymbol>()
                       .Any(f => f.IsImplicitlyDeclared && Equals(f.AssociatedSymbol, property));
        }

        public static bool IsAnonymousTypeProperty(this ISymbol symbol)
        {
            return symbol is IPropertySymbol && symbol.ContainingType != null && symbol.ContainingType.IsAnonymousType;
        }

        /// <summary>
        /// An operator the language gives (int + int), not one a type declares.
        /// </summary>
        public static bool IsBuiltinOperator(this ISymbol symbol)
        {
            return (symbol as IMethodSymbol)?.MethodKind == MethodKind.BuiltinOperator;
        }

        /// <summary>
        /// A field-like event, whose add and remove the compiler writes.
        /// </summary>
        public static bool IsCompilerGeneratedEvent(this ISymbol symbol)
        {
            return symbol is IEventSymbol e && e.AddMethod != null && e.AddMethod.IsImplicitlyDeclared;
        }

        public static bool IsConversion(this ISymbol symbol)
        {
            return (symbol as IMethodSymbol)?.MethodKind == MethodKind.Conversion;
        }

        public static bool IsExtensionMethod(this ISymbol symbol)
        {
            return (symbol as IMethodSymbol)?.IsExtensionMethod == true;
        }

        public static bool IsIQueryableMethod(this IMethodSymbol method)
        {
            return method.ContainingType?.ToDisplayString() == "System.Linq.Queryable";
        }

        public static bool IsOperator(this IMethodSymbol method)
        {
            return method.MethodKind == MethodKind.UserDefinedOperator || method.MethodKind == MethodKind.BuiltinOperator;
        }

        public static bool IsPInvoke(this IMethodSymbol method)
        {
            return method.GetDllImportData() != null;
        }

        /// <summary>
        /// The implicit value parameter of a setter or of an event's add and remove.
        /// </summary>
        public static bool IsValueParameter(this ISymbol symbol)
        {
            return symbol is IParameterSymbol parameter && parameter.Name == "value"
                   && parameter.ContainingSymbol is IMethodSymbol method
                   && (method.MethodKind == MethodKind.PropertySet
                       || method.MethodKind == MethodKind.EventAdd
                       || method.MethodKind == MethodKind.EventRemove);
        }

        public static bool IsVoidMethod(this ISymbol symbol)
        {
            return (symbol as IMethodSymbol)?.ReturnsVoid == true;
        }
        /// <summary>
        /// Where the node starts, as the debugger counts lines and columns (from 1).
        /// </summary>
        public static DebuggerPosition GetStartLocation(this SyntaxNode node)
        {
            return new DebuggerPosition(node.SyntaxTree.GetLineSpan(node.Span).StartLinePosition);
        }

        public static DebuggerPosition GetStartLocation(this SyntaxToken token)
        {
            return new DebuggerPosition(token.SyntaxTree.GetLineSpan(token.Span).StartLinePosition);
        }

        public static DebuggerPosition GetStartLocation(this SyntaxNodeOrToken nodeOrToken)
        {
            return new DebuggerPosition(nodeOrToken.SyntaxTree.GetLineSpan(nodeOrToken.Span).StartLinePosition);
        }

        /// <summary>
        /// Where the node ends (the column just after its last character), counted from 1.
        /// </summary>
        public static DebuggerPosition GetEndLocation(this SyntaxNode node)
        {
            return new DebuggerPosition(node.SyntaxTree.GetLineSpan(node.Span).EndLinePosition);
        }

        public static DebuggerRegion GetCodeRange(this SyntaxNode node)
        {
            return new DebuggerRegion(node.GetStartLocation(), node.GetEndLocation());
        }

        public static DebuggerRegion GetCodeRange(this SyntaxNodeOrToken nodeOrToken)
        {
            var lineSpan = nodeOrToken.SyntaxTree.GetLineSpan(nodeOrToken.Span);
            return new DebuggerRegion(new DebuggerPosition(lineSpan.StartLinePosition), new DebuggerPosition(lineSpan.EndLinePosition));
        }

        /// <summary>
        /// The debugger's line and column (from 1) of a position in the tree's text.
        /// </summary>
        public static DebuggerPosition GetDebuggerPosition(this SyntaxTree tree, int position)
        {
            return new DebuggerPosition(tree.GetText().Lines.GetLinePosition(position));
        }

        /// <summary>
        /// The position in the tree's text of a debugger line and column (from 1).
        /// </summary>
        public static int GetPosition(this SyntaxTree tree, DebuggerPosition location)
        {
            return tree.GetText().Lines.GetPosition(location);
        }
    }
}
