/*
 * Type lookup for a fixed semantic model and break position given by the caller. It owns a caching
 * analyzer built once in the constructor and does not listen to any debugger events.
 */
using DebuggerShared;
using EnvDTE;
using EnvDTE90a;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using ProfilingServerShared;
using SolvaVex.Infrastructure.Common;
using DebuggerShared.Extension_Methods;
using System.Collections.Concurrent;
using Microsoft.CodeAnalysis.CSharp.Symbols;
using SafeDebuggerShared.Visualizer.Controller;
using TypeInfo = DebuggerShared.Visualizer.TypeInfo;

namespace DebuggerShared.Visualizer
{
    public class StubTypeFinder : ITypeFinder
    {
        private readonly SemanticModel _semanticModel;
        private readonly int _debuggerPosition;
        private IDebuggerTypeStringAnalyzer _typeAnalyzer;

        public StubTypeFinder(SemanticModel semanticModel, int debuggerPosition)
        {
            this._semanticModel = semanticModel;
            this._debuggerPosition = debuggerPosition;
            this._typeAnalyzer = new CachingDebuggerTypeStringAnalyzer(semanticModel, debuggerPosition);
        }

        /// <summary>
        /// Follows `Parent` links up to the root value. A value with no parent is returned as
        /// itself.
        /// </summary>
        public IDataValue GetFirstAncestor(DebugValue value)
        {
            DebugValue topmost = value;
            while (topmost.Parent != null)
            {
                topmost = topmost.Parent;
            }
            return topmost;
        }

        public DebugTypeInfo GetTypeInfo(IDataValue value)
        {
            return this._typeAnalyzer.GetTypeInfo(value.ConcreteTypeReference, value.DeclaredTypeReference);
        }

        public TypeInfo GetTypeInfo(string typeInCSharp)
        {
            return this._typeAnalyzer.GetTypeInfo(typeInCSharp);
        }
    }
}
