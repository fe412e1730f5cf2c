using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using DebuggerShared;
using DebuggerShared.Commands.Context;
using DebuggerShared.Helpers.JsonSerializedDebugValues;
using DebuggerShared.Package;
using DebuggerShared.Services;
using DebuggerShared.UI;
using DebuggerShared.UI.CodeEditor;
using DebuggerShared.UI.AddSetterBreakpoints;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using DebuggerShared.Visualizer.Factory;
using DebuggerShared.Visualizer.Tracepoints;
using DebuggerShared.Visualizer.TracePoints;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Tests.WatchTree;
using Xunit;

namespace Tests.Breakpoints
{
    /// <summary>
    /// A setter breakpoint is a function breakpoint on the property's set_ method; on one object it
    /// carries a condition comparing 'this' with the object's id. Its condition and messages, written
    /// from inside the setter, are evaluated at the current break state through the object id.
    /// </summary>
    public class SetterBreakpointTests
    {
        // Made without its constructor, which asks Visual Studio for its debugger (not here); the two
        // methods tested read no field.
        private static readonly BreakpointOnPropertyHelper Helper =
            (BreakpointOnPropertyHelper)FormatterServices.GetUninitializedObject(typeof(BreakpointOnPropertyHelper));

        private static IPropertySymbol Property(string code, string typeMetadataName, string property)
        {
            var compilation = CSharpCompilation.Create("C", new[] { CSharpSyntaxTree.ParseText(code) },
                new[] { MetadataReference.CreateFromFile(typeof(object).Assembly.Location) });
            return compilation.GetTypeByMetadataName(typeMetadataName).GetMembers(property).OfType<IPropertySymbol>().Single();
        }

        [Fact]
        public void BreaksOnTheSetterOfTheOwningTypeAndOnOneObjectById()
        {
            var property = Property("namespace Shop { class Order { public class Line { public int Count { get; set; } } } }", "Shop.Order+Line", "Count");

            Assert.Equal("Shop.Order.Line.set_Count", Helper.ComposePropertySetterMethodName(property));
            Assert.Equal("(this == $1)", Helper.CreateConditionOnObjectId("$1"));
        }

        [Fact]
        public void ThisAndValueAreReadThroughTheObjectId()
        {
            var data = new SetterBreakpointAdditionalData { PropertyName = "Count", ObjectId = "$1" };

            Assert.Equal("($1).Count > 3 && ($1).Name != null",
                SetterExperessionCalculator.CalculateSimulatedSetterExpression("value > 3 && this.Name != null", data));
            // Only the lone 'value': a member called value and a named argument stay.
            Assert.Equal("x.value == Max(value: 2)",
                SetterExperessionCalculator.CalculateSimulatedSetterExpression("x.value == Max(value: 2)", data));
            // A lambda's parameter called value stays.
            Assert.Equal("Items.Any(value => value > 0) && ($1).Count > 0",
                SetterExperessionCalculator.CalculateSimulatedSetterExpression("Items.Any(value => value > 0) && value > 0", data));
        }

        [Fact]
        public void WithoutObjectIdOnlyExpressionsFreeOfThisAndValueCanBeEvaluated()
        {
            // BreakpointOnPropertyHelper stores an empty object id for a breakpoint on every instance.
            var anyInstance = new SetterBreakpointAdditionalData { PropertyName = "Count", ObjectId = string.Empty };

            Assert.Null(SetterExperessionCalculator.CalculateSimulatedSetterExpression("value > 3", anyInstance));
            Assert.Equal("Limit > 3", SetterExperessionCalculator.CalculateSimulatedSetterExpression("Limit > 3", anyInstance));
        }

        /// <summary>
        /// On a value with no C# literal the condition compares the text of the value set with the value's text
        /// (GetToString gives it as a C# string literal): the breakpoint stops when the value changes.
        /// </summary>
        [Fact]
        public void OnAnObjectTheConditionBreaksWhenTheTextOfTheValueSetDiffers()
        {
            const string code = "class Owner { } class C { void M(Owner owner) { } }";
            var tree = CSharpSyntaxTree.ParseText(code);
            var model = CSharpCompilation.Create("T", new[] { tree }, new[] { MetadataReference.CreateFromFile(typeof(object).Assembly.Location) }).GetSemanticModel(tree);
            VisualizerShared.TypeFinder = new StubTypeFinder(model, code.IndexOf("{ }") + 1);
            var owner = new DebugValue(new JsonDebugProperty("owner", "{Owner}", "Owner", "owner", "0"), true);

            Assert.Equal("value.ToString() != \"Owner\"",
                AddSetterBreakpointContextCommand.CreatePredicateForValue(new ExpressionTextAndValue(SolvaVexContext.DataTip, "owner", "owner", owner)));
        }

        /// <summary>
        /// On a property whose setter has a tracepoint the value's menu offers to disable it, as it offers to enable it.
        /// (The symbol finder, the helper and the manager are made without their constructors, which ask Visual Studio
        /// for its debugger and breakpoints; the finder's cache holds the property the debugger would find.)
        /// </summary>
        [Fact]
        public void OnAPropertyWithASetterTracepointDisableIsOfferedAsEnableIs()
        {
            var property = Property("namespace Shop { class Order { public int Count { get; set; } } }", "Shop.Order", "Count");
            var symbols = (SymbolFinder)FormatterServices.GetUninitializedObject(typeof(SymbolFinder));
            typeof(SymbolFinder).GetField("_propertySymbolCache", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(symbols, new Dictionary<string, ISymbol> { { "order.Count", property } });
            var helper = (BreakpointOnPropertyHelper)FormatterServices.GetUninitializedObject(typeof(BreakpointOnPropertyHelper));
            typeof(BreakpointOnPropertyHelper).GetField("_symbolFinder", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(helper, symbols);
            var tracepoint = new TracepointInfo(new BreakpointIdentifier("SolvaVexTracepoint", Guid.NewGuid()))
            {
                Location = new FunctionBreakpointLocation(helper.ComposePropertySetterMethodName(property), 1, 1),
                IsAlive = true,
                Enabled = true,
                AdditionalData = new TracepointAdditionalData { ClassName = "Order", PropertyName = "Count", BreakpointKind = BreakpointInfoKind.Trace | BreakpointInfoKind.Setter, BreakpointTargetType = BreakpointTargetType.OnProperty }
            };
            var manager = (TracepointsManager)FormatterServices.GetUninitializedObject(typeof(TracepointsManager));
            typeof(BreakpointsManagerBase<TracepointInfo>).GetProperty("Helper", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(manager, helper);
            typeof(BreakpointsManagerBase<TracepointInfo>).GetField("_breakpoints", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(manager, new Dictionary<BreakpointIdentifier, TracepointInfo> { { tracepoint.Identifier, tracepoint } });
            var count = new DebugValue(new JsonDebugProperty("Count", "3", "int", "order.Count", "0"), true);
            var context = new ExpressionTextAndValue(SolvaVexContext.DataTip, "order.Count", "order.Count", count);

            Assert.True(new EnableSetterTracepointContextCommand(manager, helper).CanExecute(context));
            Assert.True(new DisableSetterTracepointContextCommand(manager, helper).CanExecute(context));
        }

        /// <summary>
        /// The editor of a setter tracepoint (its kind is Trace and Setter) takes no text added from a value, while
        /// the editor of a tracepoint on a line does. (Made without its constructor, which subscribes to Visual
        /// Studio's events; the editor is taken as open on the tracepoint.)
        /// </summary>
        [Fact]
        public void TextIsAddedToAnEditedTracepointButNotToASetterTracepoint()
        {
            Func<BreakpointInfoKind, bool> canAddTo = kind =>
            {
                var controller = (TracepointEditorWindowController)FormatterServices.GetUninitializedObject(typeof(TracepointEditorWindowController));
                var fields = typeof(BreakpointEditorWindowControllerBase<TracepointInfo, TracepointEditorViewModel>);
                fields.GetField("_isWindowOpen", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(controller, true);
                fields.GetField("_currentlyEditedBreakpoint", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(controller,
                    new TracepointInfo(new BreakpointIdentifier("SolvaVexTracepoint", Guid.NewGuid())) { AdditionalData = new TracepointAdditionalData { BreakpointKind = kind } });
                return controller.CanAddToCurrentlyEditedTracepoint();
            };

            Assert.True(canAddTo(BreakpointInfoKind.Trace));
            Assert.False(canAddTo(BreakpointInfoKind.Trace | BreakpointInfoKind.Setter));
        }

        static SetterBreakpointTests()
        {
            SpecialRowNames.SetAsThePackageDoes();
        }

        /// <summary>
        /// Completion in the condition's editor after "order." on a parameter: the service lists the members of
        /// the parameter's type (as for a local, a field or an event), not only after a property.
        /// </summary>
        [Fact]
        public void CompletionAfterAParameterListsTheMembersOfItsType()
        {
            const string code = "class Order { public int Count; } class C { void M(Order order) { } }";
            var tree = CSharpSyntaxTree.ParseText(code);
            var model = CSharpCompilation.Create("T", new[] { tree }, new[] { MetadataReference.CreateFromFile(typeof(object).Assembly.Location) }).GetSemanticModel(tree);

            var completion = new EditorIntellisenseHintsService().GetAvailableSymbols(new IntellisenseSymbolsLookupParams
            {
                SemanticModel = model, PositionInModel = code.IndexOf("{ }") + 1, IntellisenseTargetString = "order.", PositionInTargetString = 5
            });

            Assert.Contains("Count", completion.Symbols.Select(symbol => symbol.Name));
        }

        /// <summary>
        /// The editor is shared: after a breakpoint on one object, a breakpoint on a property of a type whose value
        /// can't carry an object id (a static property) loads its own class, property and target type, which OK
        /// writes back into its data. (Made without its constructor, which asks Visual Studio for its debugger.)
        /// </summary>
        [Fact]
        public void TheEditorLoadsASetterBreakpointWhoseValueCanHaveNoObjectId()
        {
            var editor = (SetterBreakpointEditorViewModel)FormatterServices.GetUninitializedObject(typeof(SetterBreakpointEditorViewModel));
            editor.UpdateViewedBreakpoint(new BreakpointInfo(new BreakpointIdentifier("SolvaVexBreakpoint", Guid.NewGuid()))
            {
                AdditionalData = new SetterBreakpointAdditionalData { ClassName = "Order", PropertyName = "Count", CanHaveObjectId = true, ObjectId = "$1", BreakpointTargetType = BreakpointTargetType.SpecificInstance }
            });

            editor.UpdateViewedBreakpoint(new BreakpointInfo(new BreakpointIdentifier("SolvaVexBreakpoint", Guid.NewGuid()))
            {
                AdditionalData = new SetterBreakpointAdditionalData { ClassName = "Settings", PropertyName = "Limit", CanHaveObjectId = false, ObjectId = string.Empty, BreakpointTargetType = BreakpointTargetType.AnyInstance }
            });

            Assert.Equal("Settings", editor.ClassName);
            Assert.Equal("Limit", editor.PropertyName);
            Assert.Equal(BreakpointTargetType.AnyInstance, editor.SelectedTargetType);
            Assert.False(editor.IsSpecificInstanceSelectionEnabled);
        }
    }
}
