/*
 * Resolves C# type strings reported by the debugger into Roslyn symbols, bound at the source
 * position where execution is stopped. `GetTypeInfo` parses the string and speculatively binds it.
 * If binding yields an error type, it falls back to a name search among the namespaces and types
 * in scope. `DebugTypeInfo` pairs the concrete and declared results for a single value.
 * `NoMetadataAvailableTypeStringAnalyzer` fills the same interface with syntax only, for when no
 * semantic model exists.
 */
using System.Linq;
using Microsoft.CodeAnalysis;
using DebuggerShared.Roslyn;
using System.Collections.Concurrent;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Shared.Extensions;
using SpeculativeBindingOption = Microsoft.CodeAnalysis.SpeculativeBindingOption;

namespace DebuggerShared.Visualizer
{
    /// <summary>
    /// Holds the bound symbol, which may be null or an error type, together with the parsed syntax
    /// for one type string.
    /// </summary>
    public class TypeInfo
    {
        public ITypeSymbol Symbol { get; set; }
        public Microsoft.CodeAnalysis.CSharp.Syntax.TypeSyntax Syntax { get; set; }
    }

    public class DebuggerTypeStringAnalyzer : IDebuggerTypeStringAnalyzer
    {
        private readonly SemanticModel _model;
        private readonly int _debuggerPosition;

        public DebuggerTypeStringAnalyzer(SemanticModel model, int debuggerPosition)
        {
            _model = model;
            _debuggerPosition = debuggerPosition;
        }

        /// <summary>
        /// Binds the parsed name at `_debuggerPosition`, so aliases, usings and nested scopes
        /// visible at the break point apply. The returned `TypeInfo` always carries the parsed
        /// syntax, even when the symbol is an error type.
        /// </summary>
        public virtual TypeInfo GetTypeInfo(string typeInCSharp)
        {
            var typeSyntax = SyntaxFactory.ParseTypeName(typeInCSharp);
            var typeInfo = _model.GetSpeculativeTypeInfo(_debuggerPosition, typeSyntax, SpeculativeBindingOption.BindAsTypeOrNamespace);
            if (typeInfo.Type.IsErrorType())
            {
                // Compares each in-scope type's fully qualified metadata name with every '+'
                // turned into '.'. For example, a metadata name "Outer+Inner" matches the string
                // "Outer.Inner".
                ITypeSymbol typeSymbol = _model.LookupNamespacesAndTypes(_debuggerPosition)
                                                    .OfType<ITypeSymbol>()
                                                    .FirstOrDefault(t => t.GetFullyQualifiedMetadataName().Replace("+", ".") == typeInCSharp);
                if (typeSymbol != null && !typeSymbol.IsErrorType())
                {
                    return new TypeInfo
                    {
                        Symbol = typeSymbol,
                        Syntax = typeSyntax
                    };
                }
            }

            return new TypeInfo { Symbol = typeInfo.Type, Syntax = typeSyntax };
        }

        /// <summary>
        /// Resolves both strings independently. When the concrete string names a method, the
        /// declared result replaces it.
        /// </summary>
        public DebugTypeInfo GetTypeInfo(string concreteType, string declaredType)
        {
            var result = new DebugTypeInfo(GetTypeInfo(concreteType), GetTypeInfo(declaredType));
            if (this.IsFullNameOfAMethod(concreteType))
            {
                // we are inspecting a method group 
                result.ConcreteType = result.DeclaredType;
            }
            return result;
        }

        /// <summary>
        /// Splits at the last dot, so "N.C.M" gives type "N.C" and member "M". It returns true only
        /// when the first member of that type named "M" is a method. A string without a dot, or a
        /// prefix that resolves to no symbol, gives false.
        /// </summary>
        private bool IsFullNameOfAMethod(string typeString)
        {
            var lastDotIndex = typeString.LastIndexOf('.');
            if (lastDotIndex == -1)
            {
                return false;
            }
            string namespaceOrTypeName = typeString.Substring(0, lastDotIndex);
            string last = typeString.Substring(lastDotIndex + 1);
            ITypeSymbol typeSymbol = GetTypeInfo(namespaceOrTypeName).Symbol;
            if (typeSymbol == null)
            {
                return false;
            }

            var member = typeSymbol.GetMembers().FirstOrDefault(m => m.Name == last);
            return member is IMethodSymbol;
        }
    }

    public class DebugTypeInfo
    {
        public DebugTypeInfo(TypeInfo concreteType, TypeInfo declaredType)
        {
            ConcreteType = concreteType;
            DeclaredType = declaredType;
        }

        public TypeInfo ConcreteType { get; set; }
        public TypeInfo DeclaredType { get; set; }
    }

    /// <summary>
    /// Every result has a null `Symbol`, so callers must handle a missing symbol when no parse data
    /// exists.
    /// </summary>
    class NoMetadataAvailableTypeStringAnalyzer : IDebuggerTypeStringAnalyzer
    {
        public TypeInfo GetTypeInfo(string typeInCSharp)
        {
            return new TypeInfo
            {
                Symbol = null,
                Syntax = SyntaxFactory.ParseTypeName(typeInCSharp)
            };
        }

        public DebugTypeInfo GetTypeInfo(string concreteType, string declaredType)
        {
            return new DebugTypeInfo(GetTypeInfo(concreteType), GetTypeInfo(declaredType));
        }
    }
}
