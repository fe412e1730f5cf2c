using System.Linq;
using System.Runtime.Serialization;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.Tracepoints;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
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
    }
}
