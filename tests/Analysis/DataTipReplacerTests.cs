using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.DataTip_replacement;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.VisualStudio.TextManager.Interop;
using ProfilingServerShared;
using SafeDebuggerShared.Visualizer.DataTip_replacement;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;
using Xunit;

namespace Tests.Analysis
{
    /// <summary>
    /// Hovering code opens a data tip: the replacer MEF hands DataTipReplacerFactory finds the complete expression
    /// at the mouse's place in the view's code, evaluates it, and hands its text and value to the data tip provider
    /// DataTipProviderFactory picks. The provider here records the tip (the real one opens a WPF window).
    /// </summary>
    public class DataTipReplacerTests
    {
        private const string Code =
@"class Shop
{
    int Count(Order order)
    {
        return order.Lines.Count + 1;
    }
}";

        private class ViewParser : IRoslynServices
        {
            public SyntaxTree ParseCodeFromView(IVsTextView view) => CSharpSyntaxTree.ParseText(Code);
            public SyntaxTree ParseCodeFromFile(string fullPath) => throw new NotSupportedException();
            public SemanticModel GetSemanticModel(SyntaxTree syntaxTree) => throw new NotSupportedException();
            public SemanticModel GetSemanticModel(string forPath) => throw new NotSupportedException();
            public ITypeSymbol GetTypeSymbolByMetadataName(string metadataName) => throw new NotSupportedException();
            public ExtractMethodResult ExtractMethod(SyntaxNode nodeToExtract) => throw new NotSupportedException();
            public Workspace GetVisualStudioWorkspace() => throw new NotSupportedException();
        }

        private class Debugger : IExpressionEvaluator
        {
            public static readonly IDataValue Lines = Known.Of("3 lines");
            public readonly List<string> Evaluated = new List<string>();

            public IDataValue EvaluateExpression(string expressionText, bool allowAutoFuncEval = true, uint timeoutMillisec = 10000,
                bool allowThreadSlipping = false, bool evalFromInnerMostFrame = false)
            {
                Evaluated.Add(expressionText);
                return Lines;
            }
        }

        /// <summary>
        /// The data tip provider, recording the tips it is asked to show. It is a proxy of the interface: a class of the
        /// test assembly can't implement IDataTipProvider, since mono reads its members (Window names a WPF window) while
        /// xunit looks for tests, before WpfTypeNames is registered.
        /// </summary>
        private class RecordingProvider : RealProxy
        {
            public readonly List<DataTipInfo> Shown = new List<DataTipInfo>();

            public RecordingProvider() : base(typeof(IDataTipProvider)) { }

            public override IMessage Invoke(IMessage message)
            {
                var call = (IMethodCallMessage)message;
                if (call.MethodName == nameof(IDataTipProvider.ShowDataTip)) Shown.Add((DataTipInfo)call.Args[0]);
                var result = call.MethodName == nameof(IDataTipProvider.ShowDataTip) ? true : call.MethodName == "get_AvoidShowingDataTip" ? (object)false : null;
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        [Fact]
        public void Hovering_a_member_shows_the_value_of_its_complete_expression()
        {
            var debugger = new Debugger();
            var provider = new RecordingProvider();
            var container = new CompositionContainer(new TypeCatalog(typeof(DataTipReplacerFactory), typeof(DataTipReplacer), typeof(DataTipProviderFactory)));
            container.ComposeExportedValue<IRoslynServices>(new ViewParser());
            container.ComposeExportedValue<IExpressionEvaluator>(debugger);
            // Exported with the metadata [FeatureExport(typeof(IDataTipProvider))] gives.
            var batch = new CompositionBatch();
            batch.AddExport(new Export(AttributedModelServices.GetContractName(typeof(IDataTipProvider)), new Dictionary<string, object>
            {
                { CompositionConstants.ExportTypeIdentityMetadataName, AttributedModelServices.GetTypeIdentity(typeof(IDataTipProvider)) },
                { nameof(IFeatureMetaData.LiteVersion), false }
            }, provider.GetTransparentProxy));
            container.Compose(batch);

            // Line 5, on "Lines" of "order.Lines.Count".
            container.GetExportedValue<DataTipReplacerFactory>().GetDataTipReplacer().ShowDataTip(null, new DebuggerPosition(5, 23));

            var tip = Assert.Single(provider.Shown);
            Assert.Equal(new[] { "order.Lines" }, debugger.Evaluated);
            Assert.Equal("order.Lines", tip.Text);
            Assert.Same(Debugger.Lines, tip.Value);
            Assert.Equal(new DebuggerPosition(5, 16), tip.GetColumnLinePosition());
        }
    }
}
