/*
 * Holds what was parsed at a debugger break: the file's syntax tree, its semantic model, the break
 * position as a character offset, and the node treated as the debugged context. Callers set the
 * properties. The queries then filter the context node by the position, and the symbols in scope
 * at the position are looked up once, on first read.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Microsoft.CodeAnalysis;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Visualizer
{
    public class DebuggerBreakParseData
    {
        /// <summary>
        /// Computed on first read from SemanticModel and DebuggerPostion, so both must be set
        /// before that read; later changes to them are not picked up.
        /// </summary>
        private readonly System.Lazy<ImmutableArray<ISymbol>> _symbolsAvailableAtDebuggerPosition;

        public SemanticPosition SemanticPosition => new SemanticPosition(SemanticModel, DebuggerPostion);

        public DebuggerPosition DebuggerLocation { get; set; }

        public int DebuggerPostion { get; set; }
        public string ParsedFilePath { get; set; }
        public SyntaxTree SyntaxTree { get; set; }
        public SemanticModel SemanticModel { get; set; }
        public IEnumerable<T> GetDebuggerLocationContainedNodes<T>() where T : SyntaxNode
        {
            // Yields the context node and those of its descendants whose span contains the
            // position, filtered to T; empty when no context is set.
            return DebuggedCodeContext == null 
                ? Enumerable.Empty<T>() 
                : DebuggedCodeContext.DescendantNodesAndSelf().Where(node => node.GetLocation().SourceSpan.Contains(DebuggerPostion)).OfType<T>();
        }

        public bool IsInsideDebuggedContext(DebuggerPosition location)
        {
            return DebuggedCodeContext != null &&
                   DebuggedCodeContext.Span.Contains(SyntaxTree.GetPosition(location));
        }

        public SyntaxNode DebuggedCodeContext { get; internal set; }
        public SyntaxNode NextStatementToExecute { get; set; }

        public ImmutableArray<ISymbol> SymbolsAvailableAtDebuggerPosition => _symbolsAvailableAtDebuggerPosition.Value;

        public DebuggerBreakParseData()
        {
            _symbolsAvailableAtDebuggerPosition = new System.Lazy<ImmutableArray<ISymbol>>(
                () =>
                {
                    return SemanticModel.LookupSymbols(DebuggerPostion);
                });
        }
    }
}
