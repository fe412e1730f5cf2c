/*
 * Builds C# source text that recreates a value captured by the debugger, such as `new Foo { A = 1,
 * B = new[] { 2, 3 } }`, and formats it with Roslyn. ExportToCSharp starts at the root value and
 * calls CreateObjectCreationSyntaxFromValue. That method makes the `new` expression, then
 * CreateInitializersList turns each member into a literal, a dictionary `{ key, value }` pair, or
 * another nested creation by the same route. Which members appear depends on visibility flags read
 * from settings when the instance is built. The progress report stored per export supplies a
 * cancellation token that is checked before each member. A failure in one member is logged and the
 * member is skipped; any other failure becomes error text instead of code.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Roslyn;
using DebuggerShared.Services.ErrorNotification;
using JetBrains.Annotations;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Formatting;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Formatting;
using Microsoft.CodeAnalysis.Options;
using Microsoft.CodeAnalysis.Shared.Extensions;
using Microsoft.CodeAnalysis.Shared.Utilities;
using ProfilingServerShared;

namespace DebuggerShared.Commands.Export
{
    /// <summary>
    /// Turns a debugger value tree into formatted C# creation code; one instance can serve many
    /// exports, but each export call replaces the stored progress report.
    /// </summary>
    public class CSharpExporter
    {
        /// <summary>
        /// These four flags are read from settings once, when the instance is built, so later
        /// settings changes only affect new instances.
        /// </summary>
        private readonly bool _shouldShowPrivates = ElviRioSettings.Default.ShowingPrivates;
        private readonly bool _shouldShowInternals = ElviRioSettings.Default.ShowingInternals;
        private readonly bool _shouldShowFullyQualifiedTypeNames = ElviRioSettings.Default.ShowingFullyQualified;
        private readonly bool _shouldShowProtected = ElviRioSettings.Default.ShowingProtected;
        /// <summary>
        /// Set on every ExportToCSharp call and read before each member; when null, no cancellation
        /// check is made.
        /// </summary>
        private ExportProgressReport _progressReport;

        /// <summary>
        /// The order matches the DateTime constructor's year, month, day, hour, minute, second,
        /// millisecond parameters, and CreateArgumentListFromMembersNames emits arguments in this
        /// order, so reordering it changes the generated call.
        /// </summary>
        public static List<string> DateTimeMembers = new List<string>
        {
            "Year",
            "Month",
            "Day",
            "Hour",
            "Minute",
            "Second",
            "Millisecond"
        };

        /// <summary>
        /// The order matches TimeSpan's days, hours, minutes, seconds, milliseconds constructor,
        /// because arguments are emitted in list order.
        /// </summary>
        public static List<string> TimeSpanMembers = new List<string>
        {
            "Days",
            "Hours",
            "Minutes",
            "Seconds",
            "Milliseconds"
        };

        /// <summary>
        /// FormatNode resets each of these to its default value. IndentBraces and
        /// WrappingKeepStatementsOnSingleLine are listed here but are then forced to false there.
        /// </summary>
        public static List<Option<bool>> Options = new List<Option<bool>>()
        {
            CSharpFormattingOptions.NewLineForClausesInQuery,
            CSharpFormattingOptions.NewLineForMembersInAnonymousTypes,
            CSharpFormattingOptions.NewLineForMembersInObjectInit,
            CSharpFormattingOptions.NewLineForFinally,
            CSharpFormattingOptions.NewLineForCatch,
            CSharpFormattingOptions.NewLineForElse,
            CSharpFormattingOptions.NewLinesForBracesInLambdaExpressionBody,
            CSharpFormattingOptions.NewLinesForBracesInObjectCollectionArrayInitializers,
            CSharpFormattingOptions.NewLinesForBracesInAnonymousTypes,
            CSharpFormattingOptions.NewLinesForBracesInControlBlocks,
            CSharpFormattingOptions.NewLinesForBracesInAnonymousMethods,
            CSharpFormattingOptions.NewLinesForBracesInMethods,
            CSharpFormattingOptions.NewLinesForBracesInTypes,
            CSharpFormattingOptions.WrappingKeepStatementsOnSingleLine,
            CSharpFormattingOptions.IndentSwitchCaseSection,
            CSharpFormattingOptions.IndentSwitchSection,
            CSharpFormattingOptions.IndentBlock,
            CSharpFormattingOptions.IndentBraces,
            CSharpFormattingOptions.SpaceWithinMethodDeclarationParenthesis,
            CSharpFormattingOptions.SpaceBetweenEmptyMethodDeclarationParentheses,
            CSharpFormattingOptions.SpaceAfterMethodCallName,
            CSharpFormattingOptions.SpaceWithinMethodCallParentheses,
            CSharpFormattingOptions.SpaceBetweenEmptyMethodCallParentheses,
            CSharpFormattingOptions.SpaceAfterControlFlowStatementKeyword,
            CSharpFormattingOptions.SpaceWithinExpressionParentheses,
            CSharpFormattingOptions.SpaceWithinCastParentheses,
            CSharpFormattingOptions.SpaceWithinOtherParentheses,
            CSharpFormattingOptions.SpaceAfterCast,
            CSharpFormattingOptions.SpacesIgnoreAroundVariableDeclaration,
            CSharpFormattingOptions.SpaceBeforeOpenSquareBracket,
            CSharpFormattingOptions.SpaceBetweenEmptySquareBrackets,
            CSharpFormattingOptions.SpaceWithinSquareBrackets,
            CSharpFormattingOptions.SpaceAfterColonInBaseTypeDeclaration,
            CSharpFormattingOptions.SpaceAfterComma,
            CSharpFormattingOptions.SpaceAfterDot,
            CSharpFormattingOptions.SpaceAfterSemicolonsInForStatement,
            CSharpFormattingOptions.SpaceBeforeColonInBaseTypeDeclaration,
            CSharpFormattingOptions.SpaceBeforeComma,
            CSharpFormattingOptions.SpaceBeforeDot,
            CSharpFormattingOptions.SpaceBeforeSemicolonsInForStatement
        };

        /// <summary>
        /// Picks the literal kind from the concrete type. String is tested before numeric, and
        /// anything not matched returns None, which the caller writes as a bare identifier.
        /// </summary>
        private SyntaxKind GetLiteralKindOfValue(IDataValue value, ITypeSymbol concreteType)
        {
            if (concreteType.Is(typeof(string)))
            {
                return SyntaxKind.StringLiteralExpression;
            }
            if (concreteType.IsNumeric())
            {
                return SyntaxKind.NumericLiteralExpression;
            }
            if (concreteType.Is(typeof(char)))
            {
                return SyntaxKind.CharacterLiteralExpression;
            }
            if (concreteType.Is(typeof(bool)))
            {
                // Bool is the only case that needs the runtime value, because true and false are
                // separate syntax kinds; this cast assumes PrimitiveValue is a boxed bool.
                return (bool)value.PrimitiveValue ? SyntaxKind.TrueLiteralExpression : SyntaxKind.FalseLiteralExpression;
            }

            return SyntaxKind.None;
        }

        private ExpressionSyntax CreateSimpleLiteralCreationSyntax(IDataValue member, ITypeSymbol memberConcreteType)
        {
            var kind = GetLiteralKindOfValue(member, memberConcreteType);

            // Enums are tested after the kind lookup and override it: the value's ToString text is
            // parsed as an expression, not written as a literal.
            if (memberConcreteType.IsEnum() || memberConcreteType.IsNullableEnum())
            {
                return SyntaxFactory.ParseExpression(member.ToString());
            }
            if (kind == SyntaxKind.None)
            {
                // Types with no literal kind are written as the invariant-culture text of the
                // primitive value, used as an identifier.
                return SyntaxFactory.IdentifierName(Convert.ToString(member.PrimitiveValue, CultureInfo.InvariantCulture));
            }

            if (kind == SyntaxKind.TrueLiteralExpression || kind == SyntaxKind.FalseLiteralExpression)
            {
                return SyntaxFactory.LiteralExpression(kind);
            }

            // Dispatches on the runtime type of PrimitiveValue, not on the concrete type. Values
            // with no matching case, strings included, fall to Default and become a string literal
            // of their ToString text, which Roslyn quotes and escapes.
            return new Extension_Methods.DotNet_Extensions.SwitchOnType<object, ExpressionSyntax>(member.PrimitiveValue)
                .Case<char>(m => SyntaxFactory.LiteralExpression(kind, SyntaxFactory.Literal(m)))
                .Case<double>(GetCreationForDouble)
                .Case<float>(GetCreationForFloat)
                .Case<int>(m => SyntaxFactory.LiteralExpression(kind, SyntaxFactory.Literal(m)))
                .Case<uint>(m => SyntaxFactory.LiteralExpression(kind, SyntaxFactory.Literal(m)))
                .Case<long>(m => SyntaxFactory.LiteralExpression(kind, SyntaxFactory.Literal(m)))
                .Case<decimal>(m => SyntaxFactory.LiteralExpression(kind, SyntaxFactory.Literal(m)))
                .Case<byte>(m => SyntaxFactory.LiteralExpression(kind, SyntaxFactory.Literal(m)))
                .Case<sbyte>(m => SyntaxFactory.LiteralExpression(kind, SyntaxFactory.Literal(m)))
                .Case<short>(m => SyntaxFactory.LiteralExpression(kind, SyntaxFactory.Literal(m)))
                .Case<ushort>(m => SyntaxFactory.LiteralExpression(kind, SyntaxFactory.Literal(m)))
                .Case<ulong>(m => SyntaxFactory.LiteralExpression(kind, SyntaxFactory.Literal(m)))
                .Default(m => SyntaxFactory.LiteralExpression(kind, SyntaxFactory.Literal(m.ToString())));
        }

        /// <summary>
        /// NaN and the infinities have no numeric literal form, so they are written as
        /// `double.NaN`, `double.PositiveInfinity` or `double.NegativeInfinity`; every finite value
        /// gets a normal literal.
        /// </summary>
        private ExpressionSyntax GetCreationForDouble(double primitiveValue)
        {
            if (double.IsNaN(primitiveValue))
            {
                return CreateSimpleMemberAccess("double", "NaN");
            }
            if (double.IsPositiveInfinity(primitiveValue))
            {
                return CreateSimpleMemberAccess("double", "PositiveInfinity");
            }
            if (double.IsNegativeInfinity(primitiveValue))
            {
                return CreateSimpleMemberAccess("double", "NegativeInfinity");
            }

            return SyntaxFactory.LiteralExpression(SyntaxKind.NumericLiteralExpression,
                SyntaxFactory.Literal(primitiveValue));
        }

        private ExpressionSyntax GetCreationForFloat(float primitiveValue)
        {
            // The float is widened to double for these checks, which keeps NaN and infinity, so
            // `float.NaN` comes out for a float NaN.
            if (double.IsNaN(primitiveValue))
            {
                return CreateSimpleMemberAccess("float", "NaN");
            }
            if (double.IsPositiveInfinity(primitiveValue))
            {
                return CreateSimpleMemberAccess("float", "PositiveInfinity");
            }
            if (double.IsNegativeInfinity(primitiveValue))
            {
                return CreateSimpleMemberAccess("float", "NegativeInfinity");
            }

            return SyntaxFactory.LiteralExpression(SyntaxKind.NumericLiteralExpression,
                SyntaxFactory.Literal(primitiveValue));
        }

        /// <summary>
        /// For example, ("float", "NaN") yields the syntax for `float.NaN`.
        /// </summary>
        private static MemberAccessExpressionSyntax CreateSimpleMemberAccess(string type, string member)
        {
            return SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, SyntaxFactory.ParseTypeName(type), SyntaxFactory.IdentifierName(member));
        }

        /// <summary>
        /// Makes the `{ key, value }` complex element initializer used inside a dictionary
        /// collection initializer. Key and Value are each rendered through
        /// CreateCreationSyntaxForMember, so a key or value can itself be a nested object.
        /// </summary>
        private ExpressionSyntax CreateDictionaryInitializerFromKeyValuePair([NotNull] IDataValue member)
        {
            return SyntaxFactory.InitializerExpression(SyntaxKind.ComplexElementInitializerExpression,
                SyntaxFactory.SeparatedList<ExpressionSyntax>(new SyntaxNodeOrToken[]
                {
                    CreateCreationSyntaxForMember(member, member.GetMemberForComparison("Key")),
                    SyntaxFactory.Token(SyntaxKind.CommaToken),
                    CreateCreationSyntaxForMember(member, member.GetMemberForComparison("Value"))
                }));
        }

        /// <summary>
        /// Tries four outcomes in a fixed order: a null literal, a literal for strings, primitives
        /// and enums, a dictionary pair, and last a recursive object creation.
        /// </summary>
        [CanBeNull]
        private ExpressionSyntax CreateCreationSyntaxForMember([NotNull] IDataValue value, [NotNull] IDataValue member)
        {
            if (member.IsNull)
            {
                return SyntaxFactory.LiteralExpression(SyntaxKind.NullLiteralExpression);
            }

            // When GetUnderlyingTypeIfNullable gives null, the `??` falls back to the concrete
            // type itself, so an `int?` holding 5 is treated as an `int` and written as `5`.
            var memberConcreteType = member.GetConcreteType().GetUnderlyingTypeIfNullable() ?? member.GetConcreteType();

            if (memberConcreteType.IsStringOrPrimitiveOrEnum())
            {
                return CreateSimpleLiteralCreationSyntax(member, memberConcreteType);
            }

            // The pair form is used only when the parent's declared type implements
            // IDictionary<,>; a KeyValuePair anywhere else goes through the general object path.
            if (value.GetDeclaredType().ImplementsInterface(typeof(IDictionary<,>))
                && member.GetDeclaredType().Is(typeof(KeyValuePair<,>)))
            {
                return CreateDictionaryInitializerFromKeyValuePair(member);
            }

            // Collections and iterator values pass true, so their members become bare elements
            // instead of `Name = value` assignments.
            return CreateObjectCreationSyntaxFromValue(member, member.IsCollection() || IsMethodIterator(member));
        }

        /// <summary>
        /// Decides whether a member becomes an initializer entry. It drops members with no concrete
        /// type unless they are anonymous-type instances, keeps every member of an anonymous
        /// parent, then applies visibility rules and the special-type exclusion.
        /// </summary>
        private bool MemberShouldBeWritten(IDataValue parent, IDataValue member, ITypeSymbol memberConcreteType)
        {
            var parentConcreteType = parent.GetConcreteType().GetUnderlyingTypeIfNullable() ?? parent.GetConcreteType();

            if (memberConcreteType == null && !member.IsInstanceOfAnonymousType)
            {
                return false;
            }

            if (parent.IsInstanceOfAnonymousType)
            {
                return true;
            }

            if (!MemberAccessibilityIsCompatible(parentConcreteType, member))
            {
                return false;
            }

            // These four types are rebuilt from constructor arguments in
            // CreateArrayOrObjectCreationSyntax, so none of their members are written as
            // initializer assignments.
            if (parentConcreteType.Is(typeof(DateTime))
              || parentConcreteType.Is(typeof(DateTimeOffset))
              || parentConcreteType.Is(typeof(TimeSpan))
              || parentConcreteType.Is(typeof(Guid)))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Produces the bare `new` part in one of three shapes: `new { }` for anonymous types,
        /// `new[] { }` for iterators, and otherwise an array or object creation named after the
        /// concrete type.
        /// </summary>
        private ExpressionSyntax CreateArrayOrObjectCreationSyntax(ITypeSymbol concreteType, IDataValue value, bool isArray)
        {
            ExpressionSyntax creation;
            if (value.IsInstanceOfAnonymousType)
            {
                creation = SyntaxFactory.AnonymousObjectCreationExpression();
            }
            else if (IsMethodIterator(value))
            {
                creation = SyntaxFactory.ImplicitArrayCreationExpression(SyntaxFactory.InitializerExpression(SyntaxKind.ArrayInitializerExpression));
            }
            else
            {
                // The debugger's own type reference text is used when fully qualified names are
                // on, or when no concrete type symbol is available.
                var concreteTypeName = _shouldShowFullyQualifiedTypeNames || concreteType == null ? value.ConcreteTypeReference : concreteType.ToDisplayString(SymbolDisplayFormat.MinimallyQualifiedFormat);
                if (isArray)
                {
                    // The parsed type name is wrapped in an ArrayType here without adding any rank
                    // specifier.
                    creation = SyntaxFactory.ArrayCreationExpression(SyntaxFactory.ArrayType(SyntaxFactory.ParseTypeName(concreteTypeName)));
                }
                else
                {
                    // A trailing `?` is trimmed, so a nullable such as `DateTime?` is created as
                    // `new DateTime(...)`.
                    creation = SyntaxFactory.ObjectCreationExpression(SyntaxFactory.ParseTypeName(concreteTypeName.TrimEnd('?')));

                    var underlyingConcreteType = value.GetConcreteType().GetUnderlyingTypeIfNullable() ?? value.GetConcreteType();

                    var objectCreationExpressionSyntax = (ObjectCreationExpressionSyntax)creation;
                    // Returns early: DateTime, DateTimeOffset, TimeSpan and Guid get constructor
                    // arguments, and any other type comes back unchanged, without an argument
                    // list.
                    return new Extension_Methods.DotNet_Extensions.SwitchOnITypeSymbolConcreteType<ObjectCreationExpressionSyntax>(underlyingConcreteType)
                        .Case<DateTime>(_ => CreateArgumentListFromMembersNames(objectCreationExpressionSyntax, value, DateTimeMembers))
                        .Case<DateTimeOffset>(_ => GetDateTimeOffsetCreation(objectCreationExpressionSyntax, value))
                        .Case<TimeSpan>(_ => CreateArgumentListFromMembersNames(objectCreationExpressionSyntax, value, TimeSpanMembers))
                        .Case<Guid>(_ => AddArgumentListOfGuid(objectCreationExpressionSyntax, value))
                        .Default(_ => objectCreationExpressionSyntax);
                }
            }

            return creation;
        }

        private ObjectCreationExpressionSyntax AddArgumentListOfGuid(ObjectCreationExpressionSyntax objectCreationExpressionSyntax, IDataValue guidValue)
        {
            // Writes `new Guid("...")` using the value's ToString text as the string argument.
            return objectCreationExpressionSyntax.AddArgumentListArguments(SyntaxFactory.Argument(SyntaxFactory.LiteralExpression(SyntaxKind.StringLiteralExpression, SyntaxFactory.Literal(guidValue.ToString()))));
        }

        /// <summary>
        /// Emits one int argument per listed name that exists among the value's members, in list
        /// order; a missing name is skipped, so fewer arguments come out. A TimeSpan with Days 1,
        /// Hours 2, Minutes 3, Seconds 4 and Milliseconds 5 becomes `new TimeSpan(1, 2, 3, 4, 5)`.
        /// </summary>
        private ObjectCreationExpressionSyntax CreateArgumentListFromMembersNames(ObjectCreationExpressionSyntax creation, IDataValue value, IEnumerable<string> membersNames)
        {
            var argumentListSyntax = SyntaxFactory.ArgumentList();
            foreach (var memberName in membersNames)
            {
                var foundSecondsField = value.DataMembers.FirstOrDefault(m => m.DisplayName == memberName);
                if (foundSecondsField != null)
                {
                    // Unboxing to int requires PrimitiveValue to be a boxed int.
                    var argument = SyntaxFactory.Argument(SyntaxFactory.LiteralExpression(SyntaxKind.NumericLiteralExpression, SyntaxFactory.Literal((int)foundSecondsField.PrimitiveValue)));
                    argumentListSyntax = argumentListSyntax.AddArguments(argument);
                }
            }
            return creation.WithArgumentList(argumentListSyntax);
        }

        /// <summary>
        /// Produces `new DateTimeOffset(new DateTime(...), new TimeSpan(...))`. The date parts come
        /// from the value itself and the offset parts from its "Offset" member. The inner type
        /// names always come from typeof(...).Name, so they are unqualified whatever the setting.
        /// </summary>
        private ObjectCreationExpressionSyntax GetDateTimeOffsetCreation(ObjectCreationExpressionSyntax creation, IDataValue value)
        {
            var argumentListSyntax = SyntaxFactory.ArgumentList();
            var datetimeCreation = SyntaxFactory.ObjectCreationExpression(SyntaxFactory.ParseTypeName(typeof(DateTime).Name));
            var timespanCreation = SyntaxFactory.ObjectCreationExpression(SyntaxFactory.ParseTypeName(typeof(TimeSpan).Name));

            var offsetEnumEntry = value.DataMembers.FirstOrDefault(m => m.DisplayName == "Offset");
            var datetimeArgument = SyntaxFactory.Argument(CreateArgumentListFromMembersNames(datetimeCreation, value, DateTimeMembers));
            var offsetArgument = SyntaxFactory.Argument(CreateArgumentListFromMembersNames(timespanCreation, offsetEnumEntry, TimeSpanMembers));
            argumentListSyntax = argumentListSyntax.AddArguments(datetimeArgument, offsetArgument);

            return creation.WithArgumentList(argumentListSyntax);
        }

        /// <summary>
        /// Treats a value as an iterator in two cases: its type is unresolved but it has members
        /// and the first is named "[0]", or its type is nested in System.Linq.Enumerable. Such
        /// values are exported as `new[] { ... }` element lists.
        /// </summary>
        private bool IsMethodIterator(IDataValue value)
        {
            return value.GetConcreteType().IsErrorType() && value.HasDataMembers && value.DataMembers[0].DisplayName == "[0]"
                ||
                value.GetConcreteType()?.ContainingType.Is(typeof(Enumerable)) == true;
        }

        /// <summary>
        /// Attaches the initializer to whichever creation shape was built; anything that is not an
        /// array creation is cast to an object creation, so anonymous creations must not reach this
        /// method.
        /// </summary>
        private ExpressionSyntax AddInitializer(ExpressionSyntax objectCreator, InitializerExpressionSyntax initializer)
        {
            if (objectCreator is ArrayCreationExpressionSyntax)
            {
                return ((ArrayCreationExpressionSyntax)objectCreator).WithInitializer(initializer);
            }
            if (objectCreator is ImplicitArrayCreationExpressionSyntax)
            {
                return ((ImplicitArrayCreationExpressionSyntax)objectCreator).WithInitializer(initializer);
            }

            return ((ObjectCreationExpressionSyntax)objectCreator).WithInitializer(initializer);
        }

        /// <summary>
        /// Public entry point. The root counts as a collection when it is a collection or an
        /// iterator, which decides whether its members are written as bare elements or as
        /// assignments.
        /// </summary>
        public string ExportToCSharp(DebugValue value, ExportProgressReport progressReport = null)
        {
            try
            {
                _progressReport = progressReport;

                var objectCreation = CreateObjectCreationSyntaxFromValue(value, value.IsCollection() || IsMethodIterator(value));
                return FormatNode(objectCreation).ToFullString();
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown so the caller can abort. Any other exception is turned
                // into the returned text, so callers receive a message instead of an exception.
                throw;
            }
            catch (Exception e)
            {
                return "An error occured while exporting to C#:" + Environment.NewLine + e;
            }
        }

        /// <summary>
        /// Formats with a fresh AdhocWorkspace on each call. Every option in Options is reset to
        /// its default, then three are forced to false, so braces are not indented and single-line
        /// statements and blocks are broken across lines.
        /// </summary>
        public SyntaxNode FormatNode(SyntaxNode obj)
        {
            var workspace = new AdhocWorkspace();
            var options = workspace.Options;
            foreach (var overrideOption in Options)
            {
                options = options.WithChangedOption(overrideOption, overrideOption.DefaultValue);
            }
            options = options.WithChangedOption(CSharpFormattingOptions.IndentBraces, false);
            options = options.WithChangedOption(CSharpFormattingOptions.WrappingKeepStatementsOnSingleLine, false);
            options = options.WithChangedOption(CSharpFormattingOptions.WrappingPreserveSingleLine, false);
            workspace.Options = options;
            return Formatter.Format(obj, workspace, options);
        }

        /// <summary>
        /// The array test uses the concrete type's TypeKind, so a value with no concrete type is
        /// never treated as an array here.
        /// </summary>
        private ExpressionSyntax CreateObjectCreationSyntaxFromValue(IDataValue value, bool isCollectionElement)
        {
            var concreteType = value.GetConcreteType();
            var isArray = concreteType?.TypeKind == TypeKind.Array;

            ExpressionSyntax creation = CreateArrayOrObjectCreationSyntax(concreteType, value, isArray);

            var separatedSyntaxList = CreateInitializersList(value, isCollectionElement);

            // Anonymous objects need `new { A = 1 }` member declarators rather than an object
            // initializer, so they take a separate path.
            creation = value.IsInstanceOfAnonymousType 
                ? ConvertFromObjectInitializersToAnonymousInitializers(separatedSyntaxList, creation) 
                : CreateObjectCreationForNamedTypeObject(value, isArray, separatedSyntaxList, creation, concreteType);

            return creation;
        }

        private ExpressionSyntax ConvertFromObjectInitializersToAnonymousInitializers(SeparatedSyntaxList<ExpressionSyntax> separatedSyntaxList, ExpressionSyntax creation)
        {
            var castedSyntaxList = new SeparatedSyntaxList<AnonymousObjectMemberDeclaratorSyntax>();
            // Each `Name = value` expression built by CreateInitializersList becomes an anonymous
            // member declarator; the cast below relies on the creation having been made by the
            // anonymous branch.
            separatedSyntaxList.ForEach(i => castedSyntaxList = castedSyntaxList.Add(SyntaxFactory.AnonymousObjectMemberDeclarator(i)));

            return ((AnonymousObjectCreationExpressionSyntax)creation).WithInitializers(castedSyntaxList);
        }

        private ExpressionSyntax CreateObjectCreationForNamedTypeObject(IDataValue value, bool isValueArray, SeparatedSyntaxList<ExpressionSyntax> separatedSyntaxList, ExpressionSyntax creation, ITypeSymbol concreteType)
        {
            // With no entries, the creation is completed as `new T()` or a zero-length array;
            // otherwise an initializer is attached.
            if (separatedSyntaxList.IsEmpty())
            {
                creation = CreateEmptyObjectCreation(value, creation, concreteType);
            }
            else
            {
                // Arrays get an array initializer and everything else an object initializer;
                // collection elements still appear as bare expressions inside the braces.
                var initializers = SyntaxFactory.InitializerExpression(isValueArray ? SyntaxKind.ArrayInitializerExpression : SyntaxKind.ObjectInitializerExpression, SyntaxFactory.SeparatedList(Enumerable.Empty<ExpressionSyntax>()));
                initializers = initializers.WithExpressions(separatedSyntaxList);
                creation = AddInitializer(creation, initializers);
            }

            return creation;
        }

        /// <summary>
        /// Ensures an empty creation is still valid C#. An object creation with no arguments gains
        /// `()`, and a constructor argument list added earlier is kept. Empty arrays and iterators
        /// are rebuilt as a zero-sized array creation, since `new[] { }` has no element type to
        /// infer.
        /// </summary>
        private ExpressionSyntax CreateEmptyObjectCreation(IDataValue value, ExpressionSyntax creation, ITypeSymbol concreteType)
        {
            if (creation is ObjectCreationExpressionSyntax)
            {
                var singleCreation = (ObjectCreationExpressionSyntax)creation;
                if (singleCreation.ArgumentList == null)
                {
                    creation = singleCreation.WithArgumentList(SyntaxFactory.ArgumentList());
                }
            }
            else
            {
                var expressionSyntaxes = new SeparatedSyntaxList<ExpressionSyntax>();
                var arrayType = concreteType as IArrayTypeSymbol;

                // One `0` is added per rank, so an empty `int[,]` becomes `new int[0, 0]`; a
                // non-array iterator counts as rank 1.
                for (var i = 0; i < (arrayType?.Rank ?? 1); i++)
                {
                    expressionSyntaxes = expressionSyntaxes.Add(SyntaxFactory.ParseExpression("0"));
                }

                // For iterators the element type comes from the IEnumerable item type, because no
                // array symbol exists.
                var elementType = arrayType?.ElementType ?? concreteType.GetTypesOfItemsInIEnumerable();
                var parseTypeName = SyntaxFactory.ParseTypeName(elementType.ToDisplayString(_shouldShowFullyQualifiedTypeNames ? SymbolDisplayFormat.FullyQualifiedFormat : SymbolDisplayFormat.MinimallyQualifiedFormat));
                var syntaxList = new SyntaxList<ArrayRankSpecifierSyntax>();
                syntaxList = syntaxList.Add(SyntaxFactory.ArrayRankSpecifier(expressionSyntaxes));
                creation = SyntaxFactory.ArrayCreationExpression(SyntaxFactory.ArrayType(elementType: parseTypeName, rankSpecifiers: syntaxList));
            }

            return creation;
        }

        /// <summary>
        /// Builds the comma-separated initializer entries. Members are filtered by
        /// MemberShouldBeWritten, cast to DebugValue, and ordered so that properties come before
        /// fields. Each member is rendered inside its own try, so one failing member is logged and
        /// left out while the rest are still exported.
        /// </summary>
        private SeparatedSyntaxList<ExpressionSyntax> CreateInitializersList(IDataValue value, bool isCollectionElement)
        {
            var membersWithExpressions = new SeparatedSyntaxList<ExpressionSyntax>();
            foreach (var member in value.DataMembers
                .Where(m => MemberShouldBeWritten(value, m, m.GetConcreteType()))
                // ReSharper disable once PossibleNullReferenceException
                .Cast<DebugValue>()
                .OrderBy(debugValue => debugValue, MembersPriorityComparer.Instance))
            {
                try
                {
                    // Checked before each member, so a cancel request stops the export between
                    // members, including nested ones.
                    _progressReport?.CancellationToken.Token.ThrowIfCancellationRequested();

                    var memberCreation = CreateCreationSyntaxForMember(value, member);
                    if (memberCreation == null)
                    {
                        continue;
                    }

                    // A leading newline puts each entry on its own line before the formatter runs.
                    var trailingTrivia = SyntaxFactory.ParseTrailingTrivia("\n");
                    if (isCollectionElement)
                    {
                        membersWithExpressions = membersWithExpressions.Add(memberCreation.WithLeadingTrivia(new List<SyntaxTrivia>(trailingTrivia)));
                    }
                    else
                    {
                        // The member's display name is used as the assigned identifier, giving
                        // entries such as `Name = "x"`.
                        var assignmentExpression = SyntaxFactory.AssignmentExpression(SyntaxKind.SimpleAssignmentExpression, SyntaxFactory.IdentifierName(member.DisplayName), memberCreation);
                        membersWithExpressions = membersWithExpressions.Add(assignmentExpression.WithLeadingTrivia(new List<SyntaxTrivia>(trailingTrivia)));
                    }
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    // Logs without showing the error UI, so a member that cannot be rendered is
                    // dropped from the output silently.
                    ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Failed to report member in C# export", e);
                }
            }

            return membersWithExpressions;
        }

        /// <summary>
        /// Orders members so that properties come before fields; every other pair compares equal,
        /// and OrderBy is stable, so those keep their original relative order.
        /// </summary>
        public class MembersPriorityComparer : IComparer<DebugValue>
        {
            public static readonly MembersPriorityComparer Instance = new MembersPriorityComparer();

            public int Compare(DebugValue x, DebugValue y)
            {
                // Anonymous-type and collection members keep their original order. Only x's parent
                // is inspected, on the assumption that both values share the same parent.
                if (x.Parent.IsInstanceOfAnonymousType || x.Parent.IsCollection())
                {
                    return 0;
                }

                // Symbols are looked up by display name among the parent type's own members only,
                // so a member inherited from a base type is not found and counts as a
                // non-property.
                var members = (x.Parent.GetConcreteType().GetUnderlyingTypeIfNullable() ?? x.Parent.GetConcreteType()).GetMembers();

                var xSymbol = members.FirstOrDefault(m => m.Name == x.DisplayName);
                
                var ySymbol = members.FirstOrDefault(m=> m.Name == y.DisplayName);

                // A property sorts before a non-property; for example, with property P and field
                // F, P comes first whatever order the debugger listed them in.
                if (xSymbol is IPropertySymbol && !(ySymbol is IPropertySymbol))
                {
                    return -1;
                }
                if (ySymbol is IPropertySymbol && !(xSymbol is IPropertySymbol))
                {
                    return 1;
                }

                return 0;
            }
        }

        /// <summary>
        /// Finds the first property or field with the member's name across the types from
        /// GetInheritanceHierarchy. When there is no parent type or no matching symbol, the member
        /// is kept.
        /// </summary>
        private bool MemberAccessibilityIsCompatible(ITypeSymbol parentConcreteType, IDataValue member)
        {
            if (parentConcreteType == null)
            {
                return true;
            }

            var parents = parentConcreteType.GetInheritanceHierarchy()
                .WhereNotNull()
                .SelectMany(t => t.GetMembers(member.DisplayName));

            var symbol = parents.FirstOrDefault(m => m is IPropertySymbol || m is IFieldSymbol);

            if (symbol == null)
            {
                return true;
            }

            if (symbol is IPropertySymbol)
            {
                var propertySymbol = (IPropertySymbol)symbol;
                // A property is written only if it has a setter whose visibility is allowed. A
                // get-only property is never written, and `{ get; private set; }` is written only
                // when privates are shown.
                return propertySymbol.SetMethod != null && MemberAccessibilityIsCompatible(propertySymbol.SetMethod);
            }

            return MemberAccessibilityIsCompatible(symbol);
        }

        /// <summary>
        /// Maps the symbol's resultant visibility to the settings flags, and public is always
        /// allowed. Any other visibility throws while members are being filtered, which happens
        /// outside the per-member try, so ExportToCSharp returns its error text.
        /// </summary>
        private bool MemberAccessibilityIsCompatible(ISymbol symbol)
        {
            switch (symbol.GetResultantVisibility())
            {
                case SymbolVisibility.Private:
                    return _shouldShowPrivates;

                case SymbolVisibility.Internal:
                    return _shouldShowInternals;

                case SymbolVisibility.Protected:
                    return _shouldShowProtected;

                case SymbolVisibility.Public:
                    return true;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
