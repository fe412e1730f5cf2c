using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using DebuggerShared.Hud.Implementation.Identifier.Parameter;
using DebuggerShared.Visualizer;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using SolvaVex.VisualStudio15;
using Xunit;

namespace Tests.Analysis
{
    /// <summary>
    /// Parameter annotations: at a break, the parameters of the method holding the debugger's location
    /// get an annotation box over their names.
    /// </summary>
    public class ParameterAnnotationTests
    {
        private const string Code = @"
class C
{
    int _field = 1;
    void M(int count, string name)
    {
        var length = name.Length + count;
    }
}";

        [Fact]
        public void A_break_inside_a_method_annotates_its_parameters_and_none_outside_it()
        {
            Assert.Equal(new[] { "int count", "string name" }, NodesAt("var length").Select(n => n.ToString()));
            Assert.Empty(NodesAt("_field"));
        }

        /// <summary>
        /// The parse data as ParseDataBuilder makes it at a break (the debugged code context from its
        /// own GetDebuggedCodeContext), handed to the controller's GetNodesImpl. The controller is
        /// made without its constructor, which reaches Visual Studio's editor (not here).
        /// </summary>
        private static IEnumerable<SyntaxNodeOrToken> NodesAt(string text)
        {
            var tree = CSharpSyntaxTree.ParseText(Code);
            var position = Code.IndexOf(text);
            var builder = new ParseDataBuilder(null, new LanguageServiceVersionFactoryVS15());
            var parseData = new DebuggerBreakParseData
            {
                SyntaxTree = tree,
                DebuggerPostion = position,
                DebuggedCodeContext = builder.GetDebuggedCodeContext(tree, position)
            };
            var controller = FormatterServices.GetUninitializedObject(typeof(ParameterHudController));
            return (IEnumerable<SyntaxNodeOrToken>)typeof(ParameterHudController)
                .GetMethod("GetNodesImpl", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(controller, new object[] { parseData });
        }
    }
}
