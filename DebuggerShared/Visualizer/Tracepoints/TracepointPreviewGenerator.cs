/*
 * Provides previews for ordinary source-line tracepoints. Expressions are evaluated in the
 * debugger exactly as typed. A preview is offered only when break-state parse data exists and the
 * tracepoint's file and position lie inside the context being debugged. Roslyn is used to detect a
 * placeholder that names a variable declared on the tracepoint's own line.
 */
using System.Linq;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.ContextActions;
using EnvDTE;
using EnvDTE90a;
using JetBrains.Annotations;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SolvaVex.Debugger.Probe;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Extensions;
using ProfilingServerShared;

namespace DebuggerShared.Visualizer.Tracepoints
{
    public class TracepointPreviewGenerator : TracepointPreviewGeneratorBase
    {
        private readonly IRoslynServices _roslyn;
        private readonly FileLocation _tracepointActualLocation;

        public TracepointPreviewGenerator([NotNull] IRoslynServices roslyn, 
            [NotNull] Debugger4 debugger, 
            [NotNull] DebuggerBreakStateData breakStateData, 
            [NotNull] TracepointLexicalScopeAnalyzer lexicalScopeAnalyzer, 
            [NotNull] FileLocation tracepointActualLocation) : base(debugger, breakStateData, lexicalScopeAnalyzer)
        {
            _roslyn = roslyn;
            _tracepointActualLocation = tracepointActualLocation;
        }

        protected override IDataValue EvaluateExpression(string expression)
        {
            return _debugger.EvaluateWithSideEffects(expression);
        }

        protected override bool IsAVariableBeingDeclared(string expression)
        {
            // Finds the variable declaration at the tracepoint's position in the file's syntax
            // tree. For a tracepoint on int x = 5;, the placeholder {x} matches the declared name
            // and is reported as uninitialized. SingleOrDefault throws if more than one
            // declaration is found at that position.
            SyntaxTree tree = _roslyn.GetSemanticModel(_tracepointActualLocation.FilePath).SyntaxTree;
            var root = tree.GetRoot();
            var pos = tree.GetPosition(_tracepointActualLocation.Location);
            var decl = root.DescendantAndSelfAtLocation<VariableDeclarationSyntax>(pos).SingleOrDefault();
            return decl != null && decl.Variables.Any(v => v.Identifier.ToString() == expression);
        }

        protected override bool CanShowPreview(string expression)
        {
            // _parseData is null when the base constructor got no break-state data. These checks
            // come first because IsTracepointInsideDebuggedMethod dereferences both _parseData and
            // the location.
            return _parseData != null && expression != null && _tracepointActualLocation != null && IsTracepointInsideDebuggedMethod(_tracepointActualLocation.FilePath);
        }

        private bool IsTracepointInsideDebuggedMethod(string tpFileName)
        {
            // Both conditions must hold, so a tracepoint whose position falls in the debugged
            // range is still refused when it sits in a different file from the parsed one.
            return _parseData.IsInsideDebuggedContext(_tracepointActualLocation.Location) && tpFileName.IsSameFileName(_parseData.ParsedFilePath);
        }
    }
}
