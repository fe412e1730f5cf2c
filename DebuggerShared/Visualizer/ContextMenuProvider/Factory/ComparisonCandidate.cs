/*
 * Holds one named comparison candidate, with its kind and Roslyn type symbol, and defers building
 * its data value until CandidateValue is first read.
 */
using System;
using System.Diagnostics;
using Microsoft.CodeAnalysis;
using ProfilingServerShared;

namespace DebuggerShared.Visualizer.ContextMenuProvider.Factory
{
    public class ComparisonCandidate
    {
        private readonly Lazy<IDataValue> _candidateValue;

        public ComparisonCandidate(ComparisonCandidateType comparisonCandidateType, string name, ITypeSymbol symbol,
            Lazy<IDataValue> candidateValue)
        {
            ComparisonCandidateType = comparisonCandidateType;
            Name = name;
            TypeSymbol = symbol;
            _candidateValue = candidateValue;
        }

        public string Name { get; private set; }

        public ComparisonCandidateType ComparisonCandidateType { get; private set; }

        public ITypeSymbol TypeSymbol { get; private set; }

        /// <summary>
        /// Hidden from the debugger's variable views so that inspecting an instance does not force
        /// the Lazy to build the value; the getter builds it on first read, and later reads return
        /// the same result.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public IDataValue CandidateValue
        {
            get { return _candidateValue.Value; }
        }
    }
}
