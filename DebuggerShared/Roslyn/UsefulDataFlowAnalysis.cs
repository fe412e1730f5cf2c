/*
 * Merges several Roslyn data flow analyses into one result for a source position. Candidate nodes
 * come from codeContext.DescendantAndSelfAtLocation. Each candidate that is a block, or whose
 * parent is an executable context, is analysed over its statements before the position. The
 * innermost expression at the position inside the last such block adds one more analysis. Every
 * symbol list is then merged with duplicates removed.
 */
using DebuggerShared.Extension_Methods;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace DebuggerShared.Roslyn
{

    public class UsefulDataFlowAnalysis : DataFlowAnalysis
    {

        /// <param name="codeContext">
        ///      The node by which this analysis is performed.
        ///      Occurances (of a saved variable) found before the initialization point will be used in the analysis.
        /// </param>
        /// <param name="position"> The location in the source code where this analysis is performed. </param>
        public UsefulDataFlowAnalysis(SemanticModel model, SyntaxNode codeContext, int position)
        {
            if (model == null)
                throw new ArgumentNullException(nameof(model));

            if (codeContext == null)
                throw new ArgumentNullException(nameof(codeContext));

            // Each selected node is replaced by its associated block when one exists. The list is
            // materialized, so Any and Last below see the same items.
            var leadingBlocks = (from node in codeContext.DescendantAndSelfAtLocation(position)
                                 where node.IsKind(Microsoft.CodeAnalysis.CSharp.SyntaxKind.Block) ||
                                       node.Parent.IsExecutableContext()
                                 select node.GetAssociatedBlock() ?? node).ToList();

            // Select is deferred, so these analyses run again every time a merged property is
            // read.
            LeadingAnalyses = leadingBlocks.Select(b => GetDataFlowInBlockUntilPoint(model, b, position));

            var parametersList = codeContext.DescendantNodes().OfType<ParameterSyntax>();
            // Parameters are taken from anywhere under codeContext, including nested lambdas.
            ParamsSymList = GetParamsSymbolsList(model, position, parametersList);

            // With no leading blocks there is no position analysis and Analyses is empty. Every
            // list except DataFlowsIn is then empty, and Succeeded is true, because All holds on
            // an empty sequence.
            if (leadingBlocks.Any())
                PositionAnalysis = GetDataFlowAtPoint(model, position, leadingBlocks.Last());
        }

        private static List<ISymbol> GetParamsSymbolsList(SemanticModel model, int position, IEnumerable<ParameterSyntax> paramsList)
        {
            var paramsSymList = new List<ISymbol>();

            foreach (var paramObject in paramsList)
            {
                // Each name is parsed and bound speculatively as an expression at position.
                // Whatever symbol it resolves to there is kept, and a name that does not bind is
                // dropped.
                var symbolInfo = model.GetSpeculativeSymbolInfo(position, SyntaxFactory.ParseName(paramObject.Identifier.Text), SpeculativeBindingOption.BindAsExpression);
                if (symbolInfo.Symbol != null)
                    paramsSymList.Add(symbolInfo.Symbol);
            }

            return paramsSymList;
        }

        /// <summary>
        /// These symbols are appended to DataFlowsIn after its Distinct step, so a parameter that
        /// an analysis also reports appears there twice.
        /// </summary>
        public List<ISymbol> ParamsSymList { get; set; }
        private IEnumerable<DataFlowAnalysis> LeadingAnalyses { get; set; }
        private DataFlowAnalysis PositionAnalysis { get; set; }

        private IEnumerable<DataFlowAnalysis> Analyses
        {
            get
            {
                if (PositionAnalysis != null)
                    return LeadingAnalyses.Append(PositionAnalysis);

                return LeadingAnalyses;
            }
        }

        /// <summary>
        /// Declarations come only from the leading analyses; the position analysis is not
        /// consulted.
        /// </summary>
        public override ImmutableArray<ISymbol> VariablesDeclared => LeadingAnalyses.SelectMany(a => a.VariablesDeclared).Distinct().ToImmutableArray();

        // DataFlowsIn  - Variables that were initialized before start of block being analysed and their value may have been read inside block.
        public override ImmutableArray<ISymbol> DataFlowsIn => Analyses.SelectMany(a => a.DataFlowsIn).Distinct().Concat(this.ParamsSymList).ToImmutableArray();

        // DataFlowsOut - Variables assigned inside block being analysed whose values are probably read after or assigned values are not subsequently overwritten afterwards.
        public override ImmutableArray<ISymbol> DataFlowsOut => Analyses.SelectMany(a => a.DataFlowsOut).Distinct().ToImmutableArray();

        public override ImmutableArray<ISymbol> AlwaysAssigned => Analyses.SelectMany(a => a.AlwaysAssigned).Distinct().ToImmutableArray();

        public override ImmutableArray<ISymbol> ReadInside => Analyses.SelectMany(a => a.ReadInside).Distinct().ToImmutableArray();

        public override ImmutableArray<ISymbol> WrittenInside => Analyses.SelectMany(a => a.WrittenInside).Distinct().ToImmutableArray();

        public override ImmutableArray<ISymbol> ReadOutside => Analyses.SelectMany(a => a.ReadOutside).Distinct().ToImmutableArray();

        public override ImmutableArray<ISymbol> WrittenOutside => Analyses.SelectMany(a => a.WrittenOutside).Distinct().ToImmutableArray();

        public override ImmutableArray<ISymbol> Captured => Analyses.SelectMany(a => a.Captured).Distinct().ToImmutableArray();

        public override ImmutableArray<ISymbol> CapturedInside => Analyses.SelectMany(a => a.CapturedInside).Distinct().ToImmutableArray();

        public override ImmutableArray<ISymbol> CapturedOutside => Analyses.SelectMany(a => a.CapturedOutside).Distinct().ToImmutableArray();

        public override ImmutableArray<ISymbol> UnsafeAddressTaken => Analyses.SelectMany(a => a.UnsafeAddressTaken).Distinct().ToImmutableArray();

        public override bool Succeeded => Analyses.All(a => a.Succeeded);

        private static DataFlowAnalysis GetDataFlowAtPoint(SemanticModel model, int position, SyntaxNode block)
        {
            // The walk starts at the block and keeps descending into the child that contains
            // position until it reaches an expression. If it lands on a token or finds no such
            // child, the result is null and no position analysis is made.
            var element = block.ChildThatContainsPosition(position).AsNode();
            while (element != null && !(element is ExpressionSyntax))
                element = element.ChildThatContainsPosition(position).AsNode();

            return element != null ? model.AnalyzeDataFlow(element) : null;
        }

        private static DataFlowAnalysis GetDataFlowInBlockUntilPoint(SemanticModel model, SyntaxNode node, int position)
        {
            // Anything that is not a non-empty block is analysed as a whole.
            var block = node as BlockSyntax;
            if (block == null || !block.ChildNodes().Any())
                return model.AnalyzeDataFlow(node);

            var first = node.ChildNodes().FirstOrDefault();
            // The analysis spans from the first child to the last child that ends strictly before
            // position. For children spanning 10–20, 22–30 and 32–40, position 31 covers the first
            // two. At position 15 no child ends before it, so only the first child is analysed.
            var lastBeforePosition = node.ChildNodes().LastOrDefault(n => n.Span.End < position);
            return model.AnalyzeDataFlow(first, lastBeforePosition ?? first);
        }

        private static DataFlowAnalysis GetDataFlowInOfParameters(SemanticModel model, SyntaxNode node)
        {
            // Analyses the span from the first to the last parameter of the first parameter list
            // directly under node, or returns null when there is none.
            var parameters = node.ChildNodes().OfType<ParameterListSyntax>().FirstOrDefault();
            if (parameters != null)
                return model.AnalyzeDataFlow(parameters.Parameters.First(), parameters.Parameters.Last());

            return null;
        }
    }
}
