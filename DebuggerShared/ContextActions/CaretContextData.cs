/*
 * Carries what quick actions know about the caret: the debug mode, the syntax tree and semantic
 * model, and the node, expression, symbol and type under the caret.
 * CanEvaluateExpressionUnderCaret combines these into one check of whether the expression there
 * can be evaluated in break mode at the debugger position.
 */
using System.Collections.Immutable;
using System.Linq;
using System.Windows;
using DebuggerShared.Commands.Menus;
using DebuggerShared.QuickActions;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using DebuggerShared.Visualizer.Factory;
using EnvDTE;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using ReflectionMagic;
using System;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.ContextActions
{
    public class CaretContextData : ContextData
    {
        public CaretContextData() : base(SolvaVexContext.QuickAction)
        {
        }

        public int DebuggerPosition { get; set; }

        public bool CaretInDebuggedContext { get; set; }

        public bool CaretOnCurrentInstruction { get; set; }

        public bool CaretOnBreakPoint { get; set; }

        public bool IsInsideExecutableBlock { get; set; }

        public dbgDebugMode Mode { get; set; }

        public SyntaxTree CurrentFileSyntaxTree { get; set; }

        public SemanticModel SemanticModel { get; set; }

        public DebuggerPosition CaretLocation { get; set; }

        public SyntaxNode NodeUnderCaret { get; set; }

        public ExpressionSyntax ExpressionUnderCaret { get; set; }

        public string ExpressionText { get; set; }

        public ISymbol SymbolUnderCaret { get; set; }

        public ITypeSymbol SymbolTypeUnderCaret { get; set; }

        public string CurrentFileFullPath { get; set; }

        public Version VisualStudioVersion { get; set; }

        public string TextSelection { get; set; }
        public bool HasTextSelection => !string.IsNullOrEmpty(TextSelection);

        public bool IsOnType => SymbolUnderCaret is ITypeSymbol;

        public ImmutableArray<ISymbol> SymbolsAvailableAtDebuggerPosition { get; set; }

        /// <summary>
        /// Every check must pass. Because &amp;&amp; short-circuits, the cheap property checks run
        /// first, and parsing ExpressionText and the accessibility lookup happen only when all
        /// earlier checks succeed.
        /// </summary>
        public bool CanEvaluateExpressionUnderCaret()
        {
            var debuggerPosition = DebuggerPosition;
            // Type names, events and void-typed symbols give nothing to evaluate, so each of them
            // fails the check.
            return Mode == dbgDebugMode.dbgBreakMode &&
                   IsInsideExecutableBlock && !IsOnType &&
                   SymbolUnderCaret != null &&
                   SymbolTypeUnderCaret != null &&
                   SymbolUnderCaret.Kind != SymbolKind.Event &&
                   SymbolTypeUnderCaret.SpecialType != SpecialType.System_Void &&
                   ExpressionText != null &&
                   IsNotAnonymousClassMemberInitializer() &&
                   VsSDKExpressionEvaluator.CanEvaluateExpression(SyntaxFactory.ParseExpression(ExpressionText)) &&
                   SemanticModel.IsAccessibleIfLocal(debuggerPosition, SymbolUnderCaret, SymbolsAvailableAtDebuggerPosition);
        }

        /// <summary>
        /// Rejects the member name on the left of an initializer. In "new { X = 1 }" the parent is
        /// NameEquals. In "new C { X = 1 }" the name is the left side of an assignment inside an
        /// object initializer. A null expression passes.
        /// </summary>
        private bool IsNotAnonymousClassMemberInitializer()
        {
            if (ExpressionUnderCaret == null)
                return true;
            if (ExpressionUnderCaret.Parent is NameEqualsSyntax)
                return false;
            // The grandparent is an object initializer only when the parent is one of its
            // elements, such as an assignment; any other position passes here.
            if (!ExpressionUnderCaret.Parent.Parent.IsKind(SyntaxKind.ObjectInitializerExpression)) return true;
            var assignmentExpressionSyntax = ExpressionUnderCaret.Parent as AssignmentExpressionSyntax;
            return assignmentExpressionSyntax == null || assignmentExpressionSyntax.Left != ExpressionUnderCaret;
        }

        /// <summary>
        /// Returns false only when the caret's innermost statement is a local declaration and the
        /// caret is on the current instruction, whose declaration has not run yet.
        /// </summary>
        public bool IsCaretAndNextStatementAVariableDeclaration()
        {
            return !(NodeUnderCaret.AncestorsAndSelf().OfType<StatementSyntax>().FirstOrDefault() is LocalDeclarationStatementSyntax) || !CaretOnCurrentInstruction;
        }
    }
}
