/*
 * Extension methods over Roslyn type and member symbols that classify types (nullable, enum,
 * primitive, enumerable, Lazy, numeric), build qualified name strings, match symbols against
 * reflection types by name, and emit a stub syntax tree from a type's members. Two pieces of
 * shared state are built on first use and then reused: a list of LINQ methods taken from a private
 * compilation, and a C# syntax generator. Many checks rest on GetInheritanceHierarchy, which
 * yields the type itself and then each base type. Comparisons with a reflection Type go through
 * GetFullyQualifiedMetadataName, which builds the same shape as Type.FullName.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Extension_Methods.DotNet_Extensions;
using JetBrains.Annotations;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Editing;

namespace DebuggerShared.Roslyn
{
    public static class RoslynTypeExtensions
    {
        /// <summary>
        /// Contains uses this comparer rather than default equality, because method symbols from
        /// the private compilation built below are different objects from the symbols in a caller's
        /// compilation.
        /// </summary>
        private static readonly MethodSymbolComparer _methodSymbolComparer = new MethodSymbolComparer();

        /// <summary>
        /// The list is built once, on the first read of Value, and then shared by all callers.
        /// </summary>
        public static Lazy<List<IMethodSymbol>> LinqMethodsThatReturnIEnumerable =
            new Lazy<List<IMethodSymbol>>(PopulateLinqMethodsThatReturnIEnumerable);

        /// <summary>
        /// The generator and its workspace are created only when CreateMetadataOnlySyntaxTree first
        /// needs them.
        /// </summary>
        private static readonly Lazy<SyntaxGenerator> _generator =
            new Lazy<SyntaxGenerator>(
                () => SyntaxGenerator.GetGenerator(new AdhocWorkspace(), LanguageNames.CSharp)
            );

        private static List<IMethodSymbol> PopulateLinqMethodsThatReturnIEnumerable()
        {
            // The source is a minimal valid program so the compilation can be created; only the
            // references matter for the lookup below.
            var tree = CSharpSyntaxTree.ParseText("namespace n{ class c{static void Main(){}}}");
            // References come from the assemblies loaded in the running process, so the method
            // list follows the runtime this code runs on.
            var mref1 = MetadataReference.CreateFromFile(typeof(object).Assembly.Location);
            var mref2 = MetadataReference.CreateFromFile(typeof(System.Linq.Enumerable).Assembly.Location);
            var comp = CSharpCompilation.Create("temp__", new[] { tree }, new PortableExecutableReference[] { mref1, mref2 });
            var type = comp.GetTypeByMetadataName("System.Linq.Enumerable");

            // Keeps methods whose return type is IEnumerable<T> or implements it: Where and Select
            // qualify, ToList qualifies because List<T> implements IEnumerable<T>, while Count
            // (int) and First (T) are left out.
            return type.GetMembers().OfType<IMethodSymbol>().Where((symbol) => symbol.ReturnType.IsOrImplementGenericIEnumerable()).ToList();
        }

        public static bool IsLinqMethodsThatReturnIEnumerable(this IMethodSymbol method)
        {
            return LinqMethodsThatReturnIEnumerable.Value.Contains(method, _methodSymbolComparer);
        }

        /// <summary>
        /// Recursive: a type parameter T is true, List&lt;int&gt; is false, and
        /// Dictionary&lt;string, List&lt;T&gt;&gt; is true because one nested argument is a type
        /// parameter. Array types are not named types, so they return false.
        /// </summary>
        public static bool IsUnboundGenericType(this ITypeSymbol symbol)
        {
            if (symbol.TypeKind == TypeKind.TypeParameter)
                return true;

            var namedTypeSymbol = symbol as INamedTypeSymbol;
            return namedTypeSymbol != null && namedTypeSymbol.TypeArguments.Any(IsUnboundGenericType);
        }

        public static bool IsNullableType(this ITypeSymbol type)
        {
            // OriginalDefinition maps a constructed type such as int? to Nullable<T>, so any
            // nullable value type matches.
            return type != null && type.OriginalDefinition.SpecialType == SpecialType.System_Nullable_T;
        }

        [CanBeNull]
        public static ITypeSymbol GetUnderlyingTypeIfNullable([CanBeNull] this ITypeSymbol type)
        {
            // Null input or a non-nullable type gives null; int? gives int, its single type
            // argument.
            return !(type?.IsNullableType()).GetValueOrDefault()
                       ? null
                       : ((INamedTypeSymbol)type).TypeArguments[0];
        }

        [CanBeNull]
        public static ITypeSymbol GetUnderlyingTypeIfGeneric([CanBeNull] this ITypeSymbol type)
        {
            var namedType = type as INamedTypeSymbol;

            // Returns the generic definition, not a type argument: List<int> gives List<T>, and a
            // non-generic type gives null.
            return namedType != null && namedType.IsGenericType ? namedType.OriginalDefinition : null;
        }

        public static bool IsOrDerivesFrom(this ITypeSymbol type, ITypeSymbol targetType)
        {
            // The type itself is part of its hierarchy, so a type counts as deriving from itself;
            // interfaces are included as well.
            return type.AllInterfaces.Concat(type.GetInheritanceHierarchy()).Any(t => SymbolEqualityComparer.Comparer.Equals(t, targetType));
        }

        public static bool IsEnum([CanBeNull] this ITypeSymbol type)
        {
            return type != null && type.TypeKind == TypeKind.Enum;
        }

        public static bool IsNullableEnum([CanBeNull] this ITypeSymbol type)
        {
            return type.IsNullableType() && type.GetUnderlyingTypeIfNullable().IsEnum();
        }

        public static bool IsLazyType(this ITypeSymbol type)
        {
            // Matches by name only: the namespace must be System directly under the global
            // namespace, and since Name carries no arity, Lazy<T> and Lazy<T, TMetadata> both
            // match.
            return type.ContainingNamespace != null && type.ContainingNamespace.ContainingNamespace != null &&
                   type.ContainingNamespace.ContainingNamespace.IsGlobalNamespace &&
                   type.ContainingNamespace.Name == "System" && type.Name == "Lazy";
        }

        public static bool IsOrImplementGenericIEnumerable(this ITypeSymbol type)
        {
            // String passes this check because it implements IEnumerable<char>.
            return type.OriginalDefinition.SpecialType == SpecialType.System_Collections_Generic_IEnumerable_T ||
                   type.AllInterfaces.Any(
                       implemented =>
                           implemented.OriginalDefinition.SpecialType ==
                           SpecialType.System_Collections_Generic_IEnumerable_T);
        }

        public static bool IsGenericIEnumerable(this ITypeSymbol type)
        {
            return type.OriginalDefinition.SpecialType == SpecialType.System_Collections_Generic_IEnumerable_T;
        }

        public static bool IsIEnumerable(this ITypeSymbol type)
        {
            return type.OriginalDefinition.SpecialType == SpecialType.System_Collections_IEnumerable;
        }

        public static bool IsNumeric(this ITypeSymbol type)
        {
            return RoslynConsts.NumericTypes.Contains(type.OriginalDefinition.SpecialType);
        }

        public static IEnumerable<ITypeSymbol> GetInheritanceHierarchy(this ITypeSymbol type)
        {
            // A do-while, so the starting type is yielded before its base; an interface has no
            // base type and yields only itself.
            do
            {
                yield return type;
                type = type.BaseType;
            } while (type != null);
        }

        [CanBeNull]
        public static ITypeSymbol GetTypesOfItemsInIEnumerable(this ITypeSymbol symbol)
        {
            if (symbol == null)
                return null;
            var namedTypeSymbol = symbol as INamedTypeSymbol;
            // Direct case: IEnumerable<int> gives int.
            if (namedTypeSymbol != null && namedTypeSymbol.IsGenericIEnumerable())
            {
                return namedTypeSymbol.TypeArguments.First();
            }

            // List<int> implements IEnumerable<int> once and gives int; a type implementing both
            // IEnumerable<int> and IEnumerable<string> is ambiguous and gives null.
            var implementedInterfaces = symbol.AllInterfaces.Where(i => i.IsGenericIEnumerable()).ToList();
            if (implementedInterfaces.Count == 1)
            {
                return implementedInterfaces.First().TypeArguments.First();
            }
            if (implementedInterfaces.Count > 1)
            {
                return null; // IEnumerable in unknown type
            }

            return null;
        }

        public static bool ImplementsInterface(this ITypeSymbol type, Type interfaceType)
        {
            if (type == null)
                return false;
            return type.AllInterfaces.Any(i => i.Is(interfaceType));
        }

        [ContractAnnotation("testType: null => false")]
        public static bool Is([CanBeNull] this ITypeSymbol type, Type testType)
        {
            // Compares names, not identities, and type arguments are not part of the metadata
            // name: a List<string> symbol gives "System.Collections.Generic.List`1", which equals
            // typeof(List<>).FullName, while typeof(List<string>).FullName does not match.
            return type != null && type.GetFullyQualifiedMetadataName() == testType.FullName;
        }

        public static bool IsOrDerivesFrom(this ITypeSymbol type, Type testType)
        {
            // Walks base classes only; unlike the ITypeSymbol overload above, interfaces are not
            // checked.
            while (type != null)
            {
                if (type.Is(testType))
                    return true;
                type = type.BaseType;
            }

            return false;
        }

        public static string GetFullyQualifiedMetadataName(this ITypeSymbol type)
        {
            var ns = type.ContainingNamespace;
            // The namespace symbol's string form is its dotted name, so System.Collections gives
            // "System.Collections.".
            var namespaceName = ns != null && ns.IsGlobalNamespace ? String.Empty : ns + ".";

            var symbol = string.Empty;
            var containingType = type.ContainingType;
            while (containingType != null)
            {
                // Prepends each enclosing type, so the outermost ends up first: Inner nested in
                // Outer<T> in namespace N gives "N.Outer`1+Inner", with arity and "+" in the same
                // shape as reflection names.
                symbol = containingType.MetadataName + "+" + symbol;
                containingType = containingType.ContainingType;
            }

            return namespaceName + symbol + type.MetadataName;
        }

        public static string GetFullyQualifiedNameWithGlobalPrefix(this ITypeSymbol type)
        {
            var ns = type.ContainingNamespace;
            var namespaceName = ns != null && ns.IsGlobalNamespace ? String.Empty : ns + ".";

            var symbol = string.Empty;
            var containingType = type.ContainingType;
            while (containingType != null)
            {
                // Uses plain names and "." separators, so the same Inner gives
                // "global::N.Outer.Inner"; arity and type arguments are dropped.
                symbol = containingType.Name + "." + symbol;
                containingType = containingType.ContainingType;
            }

            return (type.Name.StartsWith("global::") ? "" : "global::") + namespaceName + symbol + type.Name;
        }

        public static string GetValueTupleUnderlyingTypeFullyQualifiedNameWithGlobalPrefix(this INamedTypeSymbol namedType)
        {
            if (!namedType.GetFullyQualifiedMetadataName().StartsWith("System.ValueTuple"))
                throw new ArgumentException("Must be a ValueTuple type");
            // TupleUnderlyingType and TypeArguments are read through reflection on the runtime
            // object; if a property is missing, GetProperty returns null and the chained call
            // throws.
            var tupleUnderlyingType = namedType.GetType().GetProperty("TupleUnderlyingType").GetValue(namedType);
            var typeArguments = (IEnumerable<ITypeSymbol>)tupleUnderlyingType.GetType().GetProperty("TypeArguments").GetValue(tupleUnderlyingType);
            // Each element is named with the global prefix, so (int a, string b) gives
            // "(global::System.Int32, global::System.String)".
            var args = String.Join(", ", typeArguments.Select(GetFullyQualifiedNameWithGlobalPrefix));

            return $"({args})";
        }


        /// <summary>
        /// Checks if the type has any properties
        /// </summary>
        public static bool HasAnyPropertries(this ITypeSymbol s)
        {
            // GetMembers returns only members declared on this type, so inherited properties do
            // not count.
            return s.GetMembers().OfType<IPropertySymbol>().Any();
        }

        public static bool IsStringOrPrimitiveOrEnum([CanBeNull] this ITypeSymbol type)
        {
            // The middle check covers nullable forms such as int? and a nullable enum; for a
            // non-nullable type it receives null and gives false.
            return type.IsPrimitiveOrEnum() || type.GetUnderlyingTypeIfNullable().IsPrimitiveOrEnum() || type.IsString();
        }

        public static bool IsStringOrPrimitiveOrEnumOrDecimal([CanBeNull] this ITypeSymbol type)
        {
            return type.IsStringOrPrimitiveOrEnum() || type.IsDecimal();
        }

        public static bool IsStringOrPrimitiveOrDecimal([CanBeNull] this ITypeSymbol type)
        {
            // Unlike the methods above, enums and nullable types do not count here.
            return type.IsPrimitive() || type.IsString() || type.IsDecimal();
        }

        public static bool IsDecimal([CanBeNull] this ITypeSymbol type)
        {
            return type != null && type.SpecialType == SpecialType.System_Decimal;
        }

        public static bool IsString([CanBeNull] this ITypeSymbol type)
        {
            return type != null && type.SpecialType == SpecialType.System_String;
        }

        public static bool IsPrimitiveOrEnum([CanBeNull] this ITypeSymbol type)
        {
            return type != null && (type.IsEnum() || type.SpecialType.In(RoslynConsts.PrimitiveTypes));
        }

        public static bool IsPrimitive([CanBeNull] this ITypeSymbol type)
        {
            return type != null && type.SpecialType.In(RoslynConsts.PrimitiveTypes);
        }

        public static bool IsInstantiableReferenceType([CanBeNull] this ITypeSymbol type)
        {
            // Abstract classes pass; only static classes and non-class kinds are excluded.
            return type != null && !type.IsStatic && type.TypeKind == TypeKind.Class;
        }

        public static bool HasOrInheritsAttribute<TAttribute>([CanBeNull] this ITypeSymbol symbol)
            where TAttribute : Attribute
        {
            // Checks the type and its base classes only; attributes on implemented interfaces are
            // not considered.
            return symbol?.GetInheritanceHierarchy().Any(t => t.HasAttribute<TAttribute>()) ?? false;
        }

        public static bool HasAttribute<TAttribute>([CanBeNull] this ISymbol symbol) where TAttribute : Attribute
        {
            // Attributes match by full metadata name through Is, and Is returns false when
            // AttributeClass is null.
            return symbol?.GetAttributes().Any(a => a.AttributeClass.Is(typeof(TAttribute))) ?? false;
        }

        public static bool IsComType(this ITypeSymbol type)
        {
            if (type == null)
                return false;

            // IsComImport is read from a non-public instance property on the symbol's runtime
            // class; when that property is not found, the type counts as not COM.
            var property = type.GetType().GetProperty("IsComImport", BindingFlags.Instance | BindingFlags.NonPublic);
            return property != null && (bool)property.GetValue(type);
        }

        public static SyntaxTree CreateMetadataOnlySyntaxTree(
            [NotNull]
            this ITypeSymbol type, Func<ISymbol, bool> filter)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));

            var namespaceName = type.ContainingNamespace.ToString();

            var generator = _generator.Value;
            var namespaceNode = generator.NamespaceDeclaration(namespaceName);

            var typeNode = generator.ClassDeclaration(type.Name);
            typeNode = generator.AddBaseType(typeNode, generator.TypeExpression(type.BaseType));
            // Replaces whatever modifiers the generator set with exactly public partial; the cast
            // holds because the C# generator produces a ClassDeclarationSyntax.
            typeNode = ((ClassDeclarationSyntax)typeNode).WithModifiers(SyntaxFactory.TokenList(SyntaxFactory.Token(SyntaxKind.PublicKeyword), SyntaxFactory.Token(SyntaxKind.PartialKeyword)));

            // Members come from every level of the hierarchy, including System.Object, so the
            // filter decides what is kept; an override and the member it overrides can both pass.
            var members = type.GetInheritanceHierarchy().SelectMany(t1 => t1.GetMembers()).ToList().Where(filter)
                              .ToList();

            // Member kinds the helpers do not handle give null and are dropped here.
            typeNode = generator.AddMembers(typeNode, members.Select(memberSymbol => GenerateSyntaxNodeFromSymbol(memberSymbol, generator)).WhereNotNull());

            namespaceNode = generator.AddMembers(namespaceNode, typeNode);
            // The text is parsed again, so the result is a standalone tree with whitespace
            // normalized to four-space indentation.
            return SyntaxFactory.ParseSyntaxTree(namespaceNode.NormalizeWhitespace(indentation: "    ").ToString());
        }

        public static bool AppearsInList(this ISymbol symbol, IEnumerable<ISymbol> allExistingSymbols)
        {
            // Compares display strings, so symbols from different compilations with the same
            // signature match; each call formats every listed symbol again.
            return allExistingSymbols.Any(s => s.ToDisplayString().Equals(symbol.ToDisplayString()));
        }

        private static SyntaxNode GenerateSyntaxNodeFromSymbol(ISymbol memberSymbol, SyntaxGenerator generator)
        {
            // The first matching case wins; nested types and other symbol kinds give null.
            return new SwitchOnType<ISymbol, SyntaxNode>(memberSymbol).
                Case((IPropertySymbol property) => CreatePropertyNode(property, generator)).
                Case((IMethodSymbol method) => CreateMethodNode(method, generator)).
                Case((IEventSymbol @event) => CreateEventNode(@event, generator)).
                Case((IFieldSymbol @field) => CreateFieldNode(@field, generator)).
                Default(n => null);
        }

        private static SyntaxNode CreateFieldNode(IFieldSymbol @field, SyntaxGenerator generator)
        {
            // Fields that cannot be referenced by name, such as compiler-generated backing fields,
            // are skipped.
            if (!@field.CanBeReferencedByName)
                return null;

            return generator.FieldDeclaration(@field);
        }

        private static SyntaxNode CreateEventNode(IEventSymbol @event, SyntaxGenerator generator)
        {
            return generator.EventDeclaration(@event);
        }

        private static SyntaxNode CreateMethodNode(IMethodSymbol method, SyntaxGenerator generator)
        {
            // Property and event accessors, operators, destructors and static constructors have
            // other MethodKind values and give null; accessors come out through their property or
            // event declarations instead.
            if (method.MethodKind == MethodKind.Ordinary ||
                method.MethodKind == MethodKind.EventRaise)
            {
                return generator.MethodDeclaration(method);
            }

            if (method.MethodKind == MethodKind.Constructor)
            {
                return generator.ConstructorDeclaration(method);
            }
            return null;
        }

        private static SyntaxNode CreatePropertyNode(IPropertySymbol property, SyntaxGenerator generator)
        {
            if (property.IsImplicitlyDeclared)
                return null;

            if (property.IsIndexer)
            {
                return generator.IndexerDeclaration(property);
            }

            return generator.PropertyDeclaration(property);
        }

        /// <summary>
        /// Checks if the type has a proper ToString override.
        /// </summary>
        public static bool HasToStringOverride(this ITypeSymbol type)
        {
            // Object.ToString is virtual, not an override, so object alone gives false; any
            // override with no parameters on the type or a base class gives true, for example int,
            // or a class whose base overrides ToString.
            return type != null && type.GetInheritanceHierarchy().Any(t => t.GetMembers("ToString").OfType<IMethodSymbol>().Any(m => m.IsOverride && m.Parameters.IsEmpty));
        }
    }
}
