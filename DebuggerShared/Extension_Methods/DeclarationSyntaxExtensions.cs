using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace DebuggerShared.Roslyn
{
    public static class DeclarationSyntaxExtensions
    {
        /// <summary>
        /// The property's set accessor, or null for a get-only or expression-bodied property.
        /// </summary>
        public static AccessorDeclarationSyntax GetSetter(this PropertyDeclarationSyntax property)
        {
            return property.AccessorList?.Accessors.FirstOrDefault(accessor => accessor.IsKind(SyntaxKind.SetAccessorDeclaration));
        }

        /// <summary>
        /// The type's metadata name, read from the syntax alone: enclosing namespaces joined by '.',
        /// enclosing types by '+', and a generic type's arity after a '`' (e.g. "Ns.Outer+Inner`1"),
        /// the form Compilation.GetTypeByMetadataName and the runtime's type names use.
        /// </summary>
        public static string GetFullyQualifiedName(this BaseTypeDeclarationSyntax typeDeclaration)
        {
            var typeNames = new List<string>();
            for (SyntaxNode node = typeDeclaration; node != null; node = node.Parent)
            {
                if (node is BaseTypeDeclarationSyntax type)
                {
                    var arity = (type as TypeDeclarationSyntax)?.Arity ?? 0;
                    typeNames.Insert(0, arity > 0 ? type.Identifier.ValueText + "`" + arity : type.Identifier.ValueText);
                }
                else if (node is NamespaceDeclarationSyntax ns)
                {
                    var nestedName = string.Join("+", typeNames);
                    var enclosingNamespaces = node.Ancestors().OfType<NamespaceDeclarationSyntax>().Reverse().Select(n => n.Name.ToString());
                    return string.Join(".", enclosingNamespaces.Concat(new[] { ns.Name.ToString(), nestedName }));
                }
            }
            return string.Join("+", typeNames);
        }

        /// <summary>
        /// The invocations in the method's own body that call the method itself (whatever the
        /// type arguments); none when there is no method.
        /// </summary>
        public static IEnumerable<InvocationExpressionSyntax> GetRecursiveCallInvocations(this SemanticModel semanticModel, MethodDeclarationSyntax method)
        {
            if (method == null)
            {
                return Enumerable.Empty<InvocationExpressionSyntax>();
            }
            var methodSymbol = semanticModel.GetDeclaredSymbol(method);
            return method.DescendantNodes()
                         .OfType<InvocationExpressionSyntax>()
                         .Where(invocation => Equals((semanticModel.GetSymbolInfo(invocation).Symbol as IMethodSymbol)?.OriginalDefinition, methodSymbol));
        }
    }
}
