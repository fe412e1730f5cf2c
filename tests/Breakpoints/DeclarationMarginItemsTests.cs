using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Commands.Menus;
using DebuggerShared.ContextActions;
using DebuggerShared.ContextActions.DeclarationActions;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.TextManager.Interop;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;
using Xunit;

namespace Tests.Breakpoints
{
    /// <summary>
    /// The quick-actions margin shows declaration actions beside each type and each of its members
    /// (methods, constructors, properties, fields), read from the file's syntax.
    /// </summary>
    public class DeclarationMarginItemsTests
    {
        private const string Code =
@"namespace Shop
{
    interface IPriced { decimal Price(); }
    enum Kind { A, B }
    class Order
    {
        int _count, _left;
        public Order() { }
        public string Name { get; set; }
        public void Add() { }
        static decimal Total() { return 0; }
    }
}";

        private class FileParser : IRoslynServices
        {
            public SyntaxTree ParseCodeFromFile(string fullPath) => fullPath == "Order.cs" ? CSharpSyntaxTree.ParseText(Code) : null;
            public SemanticModel GetSemanticModel(SyntaxTree syntaxTree) => throw new System.NotSupportedException();
            public SemanticModel GetSemanticModel(string forPath) => throw new System.NotSupportedException();
            public SyntaxTree ParseCodeFromView(IVsTextView view) => throw new System.NotSupportedException();
            public ITypeSymbol GetTypeSymbolByMetadataName(string metadataName) => throw new System.NotSupportedException();
            public ExtractMethodResult ExtractMethod(SyntaxNode nodeToExtract) => throw new System.NotSupportedException();
            public Workspace GetVisualStudioWorkspace() => throw new System.NotSupportedException();
        }

        private static DeclarationMarginItemsProvider Provider() =>
            new DeclarationMarginItemsProvider(Enumerable.Empty<IMenuItemBuilder<DeclarationContextData>>(), new FileParser());

        [Fact]
        public void EveryMemberOfTheClassGetsAnItemOnItsLine()
        {
            var items = Provider().GetMarginItems("Order.cs", new Span(0, 100)).ToList();

            // Lines (one-based): class 5, fields 7, constructor 8, property 9, methods 10 and 11;
            // the interface and the enum get none.
            Assert.Equal(new[] { 5, 7, 8, 9, 10, 11 }, items.Select(i => i.LineNumber));
            Assert.Equal(new[] { "Class", "Method", "Method", "Method", "Method", "Method" }, items.Select(i => i.IconUri));
            Assert.Equal(VisualStudioMode.DebugFocus, items[0].AvailableInModes);
            Assert.All(items.Skip(1), i => Assert.Equal(VisualStudioMode.Break, i.AvailableInModes));
        }

        [Fact]
        public void OnlyTheRequestedLinesAndParsedFilesGiveItems()
        {
            Assert.Equal(new[] { 10, 11 }, Provider().GetMarginItems("Order.cs", new Span(10, 5)).Select(i => i.LineNumber));
            Assert.Empty(Provider().GetMarginItems("Unknown.cs", new Span(0, 100)));
        }
    }
}
