/*
 * Tests the code editor's quick-actions margin providers, which return one item per qualifying
 * line in a requested span. DeclarationMarginItemsProvider gets its syntax tree through
 * IRoslynServices.ParseCodeFromFile; here a stub parses a fixed source for "Order.cs" and throws
 * on every other member. ConditionalBreakpointMarginItemsProvider reads breakpoints from a
 * BreakpointsManager created without its constructor. The manager is filled through
 * OnBreakpointAdded, and the tests check the lines of the items and the lines reported by
 * MarginItemsChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using DebuggerShared.Commands.Menus;
using DebuggerShared.ContextActions;
using DebuggerShared.ContextActions.DeclarationActions;
using DebuggerShared.Commands.QuickActions.Tracepoint;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.Tracepoints.ContextActions;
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
        /// <summary>
        /// The asserts count lines from the namespace line as 1: the interface is on 3, the enum on
        /// 4, class Order on 5, the fields on 7, the constructor on 8, the property on 9, Add on 10
        /// and Total on 11.
        /// </summary>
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

        /// <summary>
        /// Only ParseCodeFromFile answers; any other member throws NotSupportedException, so a
        /// provider that called one of them would fail the test. For any path but "Order.cs" it
        /// returns null, which the second test uses as a file with no syntax tree.
        /// </summary>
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

        /// <summary>
        /// The provider gets no menu item builders, so the tests check only each item's line, icon
        /// and modes.
        /// </summary>
        private static DeclarationMarginItemsProvider Provider() =>
            new DeclarationMarginItemsProvider(Enumerable.Empty<IMenuItemBuilder<DeclarationContextData>>(), new FileParser());

        [Fact]
        public void EveryMemberOfTheClassGetsAnItemOnItsLine()
        {
            // Span(0, 100) reaches past the source's eleven lines, so every declaration is in
            // range.
            var items = Provider().GetMarginItems("Order.cs", new Span(0, 100)).ToList();

            // Lines (one-based): class 5, fields 7, constructor 8, property 9, methods 10 and 11;
            // the interface and the enum get none.
            Assert.Equal(new[] { 5, 7, 8, 9, 10, 11 }, items.Select(i => i.LineNumber));
            // Only the class gets the "Class" icon; the field, constructor and property lines get
            // "Method" like the two methods.
            Assert.Equal(new[] { "Class", "Method", "Method", "Method", "Method", "Method" }, items.Select(i => i.IconUri));
            // The class item is offered in DebugFocus mode, while each member item is offered in
            // Break mode.
            Assert.Equal(VisualStudioMode.DebugFocus, items[0].AvailableInModes);
            Assert.All(items.Skip(1), i => Assert.Equal(VisualStudioMode.Break, i.AvailableInModes));
        }

        [Fact]
        public void OnlyTheRequestedLinesAndParsedFilesGiveItems()
        {
            Assert.Equal(new[] { 10, 11 }, Provider().GetMarginItems("Order.cs", new Span(10, 5)).Select(i => i.LineNumber));
            // When ParseCodeFromFile returns null, the provider gives an empty sequence instead of
            // throwing.
            Assert.Empty(Provider().GetMarginItems("Unknown.cs", new Span(0, 100)));
        }

        /// <summary>
        /// A conditional breakpoint the IDE reports first unbound and then bound (the breakpoint manager raises
        /// Updated for the second report) gets its margin item on the bound line.
        /// </summary>
        [Fact]
        public void AConditionalBreakpointBoundAfterItWasAddedGetsItsItem()
        {
            var manager = ConditionalBreakpointsManager();
            var provider = new ConditionalBreakpointMarginItemsProvider(manager, Enumerable.Empty<IMenuItemBuilder<BreakpointContext>>());
            var guid = Guid.NewGuid();

            manager.OnBreakpointAdded(ConditionalBreakpoint(guid, null));
            manager.OnBreakpointAdded(ConditionalBreakpoint(guid, 10));

            Assert.Equal(new[] { 10 }, provider.GetMarginItems("Order.cs", new Span(0, 100)).Select(i => i.LineNumber));
        }

        /// <summary>
        /// A conditional breakpoint updated onto another line has its old line redrawn as well as its new one, so
        /// its old icon goes away.
        /// </summary>
        [Fact]
        public void AConditionalBreakpointUpdatedOntoAnotherLineRedrawsItsOldLine()
        {
            var manager = ConditionalBreakpointsManager();
            var provider = new ConditionalBreakpointMarginItemsProvider(manager, Enumerable.Empty<IMenuItemBuilder<BreakpointContext>>());
            var guid = Guid.NewGuid();
            manager.OnBreakpointAdded(ConditionalBreakpoint(guid, 10));
            var redrawn = new List<int>();
            // Each affected span's Start is recorded, so the list collects the line numbers the
            // provider asks the margin to redraw.
            provider.MarginItemsChanged += (sender, e) => redrawn.AddRange(e.AffectedLines.Select(span => span.Start));

            manager.OnBreakpointAdded(ConditionalBreakpoint(guid, 11));

            Assert.Equal(new[] { 10, 11 }, redrawn);
            Assert.Equal(new[] { 11 }, provider.GetMarginItems("Order.cs", new Span(0, 100)).Select(i => i.LineNumber));
        }

        private static BreakpointsManager ConditionalBreakpointsManager()
        {
            // The manager's constructor subscribes to the IDE's breakpoint service and debugger events.
            var manager = (BreakpointsManager)FormatterServices.GetUninitializedObject(typeof(BreakpointsManager));
            // _breakpoints is private to the generic base BreakpointsManagerBase<BreakpointInfo>,
            // and reflection on the derived type does not return a base class's private fields, so
            // the lookup goes through the base type.
            typeof(BreakpointsManagerBase<BreakpointInfo>).GetField("_breakpoints", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(manager, new Dictionary<BreakpointIdentifier, BreakpointInfo>());
            return manager;
        }

        private static DebuggerBreakpointInfo ConditionalBreakpoint(Guid guid, int? boundLine) =>
            new DebuggerBreakpointInfo(new BreakpointIdentifier("SolvaVexBreakpoint", guid))
            {
                Location = new FileBreakpointLocation("Order.cs", 10, 1),
                ActualLocation = boundLine == null ? null : new FileLocation(new DebuggerPosition(boundLine.Value, 1), "Order.cs"),
                AdditionalData = new ConditionalBreakpointAdditionalData()
            };
    }
}
