/*
 * Finds class, struct, method, constructor, property and field declarations in a C# file and turns
 * the ones on the requested lines into margin items, each with an icon and a debugger mode.
 * GetMarginItems parses the file through the injected Roslyn services and walks the syntax tree.
 * It keeps declarations whose line falls in the requested span, wraps each in a
 * DeclarationContextData, drops those the base provider rejects and builds the item.
 * NotifyBufferChanged does no parsing; it only forwards the changed path and lines as a
 * MarginItemsChanged event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Extension_Methods.DotNet_Extensions;
using DebuggerShared.Misc;
using DebuggerShared.QuickActions;
using DebuggerShared.Roslyn;
using DebuggerShared.Services.ErrorNotification;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SolvaVex.Infrastructure.Common;

namespace DebuggerShared.ContextActions.DeclarationActions
{
    /// <summary>
    /// MEF creates one shared instance, so the same provider and its injected Roslyn services serve
    /// every importer.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class DeclarationMarginItemsProvider : ContextActionsProvider<DeclarationContextData>, IMarginItemsProvider
    {
        private readonly IRoslynServices _roslyn;
        private const int Priority = 2000;
        /// <summary>
        /// Kinds that get the DebugFocus mode in CreateMarginItem; every other declaration gets
        /// Break.
        /// </summary>
        private static readonly IEnumerable<SyntaxKind> _types = new[]
        {
            SyntaxKind.ClassDeclaration,
            SyntaxKind.StructDeclaration
        };
        /// <summary>
        /// Icon names by declaration kind, covering exactly the kinds CreateContext builds a
        /// context for; methods, constructors, properties and fields share one icon.
        /// </summary>
        private static readonly IReadOnlyDictionary<SyntaxKind, string> _icons = new Dictionary<SyntaxKind, string>
        {
            {SyntaxKind.ClassDeclaration, "Class"},
            {SyntaxKind.StructDeclaration, "Structure"},
            {SyntaxKind.MethodDeclaration, "Method"},
            {SyntaxKind.ConstructorDeclaration, "Method"},
            {SyntaxKind.PropertyDeclaration, "Method"},
            {SyntaxKind.FieldDeclaration, "Method"}
        };

        [ImportingConstructor]
        public DeclarationMarginItemsProvider([ImportMany] IEnumerable<IMenuItemBuilder<DeclarationContextData>> menuItemBuilders, IRoslynServices roslyn)
            : base(menuItemBuilders)
        {
            try
            {
                _roslyn = roslyn;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        public IEnumerable<MarginItem> GetMarginItems(string documentFullPath, Microsoft.VisualStudio.Text.Span lineCollection)
        {
            // The file is parsed again on every call, and a null tree yields an empty sequence.
            var tree = _roslyn.ParseCodeFromFile(documentFullPath);
            if (tree == null)
            {
                return Enumerable.Empty<MarginItem>();
            }
            return tree.GetRoot()
                .DescendantNodesAndSelf(n => !n.IsKind(SyntaxKind.InterfaceDeclaration))
                .OfType<MemberDeclarationSyntax>()
                .Where(d => lineCollection.Contains(GetLineNumber(d)))
                .Select(d => CreateContext(d, documentFullPath))
                .Where(ValidateContext)
                .Select(CreateMarginItem);
        }

        public void NotifyBufferChanged(string documentFullPath, NormalizedLineSpanCollection lineCollection)
        {
            UpdateMarginItems(documentFullPath, lineCollection);
        }

        public event EventHandler<MarginItemsChangedEventArgs> MarginItemsChanged;

        private DeclarationContextData CreateContext(MemberDeclarationSyntax memberDeclarationSyntax, string documentFullPath)
        {
            // Fields take the first declared variable's name, so int a, b; gives one context named
            // a. Any other member kind maps to null.
            return new SwitchOnType<MemberDeclarationSyntax, DeclarationContextData>(memberDeclarationSyntax)
                .Case<ClassDeclarationSyntax>(d => new DeclarationContextData(d, d.Identifier.Text, documentFullPath))
                .Case<StructDeclarationSyntax>(d => new DeclarationContextData(d, d.Identifier.Text, documentFullPath))
                .Case<MethodDeclarationSyntax>(d => new DeclarationContextData(d, d.Identifier.Text, documentFullPath))
                .Case<ConstructorDeclarationSyntax>(d => new DeclarationContextData(d, d.Identifier.Text, documentFullPath))
                .Case<PropertyDeclarationSyntax>(d => new DeclarationContextData(d, d.Identifier.Text, documentFullPath))
                .Case<FieldDeclarationSyntax>(d => new DeclarationContextData(d, d.Declaration.Variables.First().Identifier.Text, documentFullPath))
                .Default(_ => null);
        }

        private MarginItem CreateMarginItem(DeclarationContextData context)
        {
            // Classes and structs get DebugFocus, and all other supported members get Break;
            // the fixed Priority is passed through for every item.
            var mode = context.Declaration.IsKindOf(_types) ? VisualStudioMode.DebugFocus : VisualStudioMode.Break;
            return CreateMarginItem(context, Priority,
                GetLineNumber(context.Declaration),
                context.DocumentFullPath,
                GetIcon(context.Declaration),
                mode);
        }

        private static int GetLineNumber(MemberDeclarationSyntax declaration)
        {
            // Type declarations are placed on the line of their class or struct keyword, so
            // attributes above the type do not move the item. Other members use the start location
            // of the declaration node itself.
            var typeDeclarationSyntax = declaration as TypeDeclarationSyntax;
            return typeDeclarationSyntax == null ? declaration.GetStartLocation().Line : typeDeclarationSyntax.Keyword.GetStartLocation().Line;
        }

        private static string GetIcon(MemberDeclarationSyntax memberDeclarationSyntax)
        {
            // The indexer throws for a kind missing from _icons; it is only reached for contexts
            // that CreateContext produced.
            return _icons[memberDeclarationSyntax.Kind()];
        }

        private void UpdateMarginItems(string documentFullPath, NormalizedLineSpanCollection lineCollection)
        {
            // The event carries the same path and line spans that the buffer change reported.
            MarginItemsChanged(this, new MarginItemsChangedEventArgs(documentFullPath, lineCollection));
        }
    }
}
