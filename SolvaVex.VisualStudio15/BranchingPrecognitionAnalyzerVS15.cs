/*
 * Predicts which switch section will run next, for the branching precognition display, and adds
 * local-function support to the base analyzer. The chosen section is the first one whose
 * statements contain a node that PredictOrchestrator reports as reached. If none matches, the
 * section carrying a default label is used instead, and every other section is reported as
 * non-branching. Local functions count as methods, and their block bodies supply the statements to
 * analyze. One shared instance is exported through MEF.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Hud.Implementation.Precognition.BooleanPrecognition;
using DebuggerShared.Hud.Implementation.Simplify;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.DataValues;
using SolvaVex.Infrastructure.ExtensionMethods;

namespace SolvaVex.VisualStudio15
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class BranchingPrecognitionAnalyzerVS15
        : BranchingPrecognitionAnalyzer
    {
        /// <summary>
        /// Keyed by case-pattern labels; emptied each time the debugger enters design mode.
        /// </summary>
        private readonly Dictionary<CasePatternSwitchLabelSyntax, IDataValue> _switchLabelPatternValues;

        [ImportingConstructor]
        public BranchingPrecognitionAnalyzerVS15(IRoslynServices roslyn, CompleteExpressionViewModelRepository repository)
            : base(roslyn, repository)
        {
            // Exceptions are logged without showing UI rather than rethrown, so MEF composition
            // still yields an instance.
            try
            {
            _switchLabelPatternValues = new Dictionary<CasePatternSwitchLabelSyntax, IDataValue>();
                VisualStudioEvents.DebuggerEnterDesignMode += (o, e) => { _switchLabelPatternValues.Clear(); };

            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        protected override BranchingPrecognitionAnalysis CreateAnalysis(SwitchStatementSyntax statement, IDataValue value)
        {
            SwitchSectionSyntax section = null;
            // Section order decides ties: the earliest reached section wins.
            foreach (var current in statement.Sections)
            {
                if (IsMatch(current))
                {
                    section = current;
                    break;
                }
            }
            if (section == null)
            {
                // A section is chosen if any of its labels is default, even when it also has case
                // labels.
                section = statement.Sections.FirstOrDefault(candidate => candidate.Labels.Any(label => label is DefaultSwitchLabelSyntax));
            }
            // With three sections and the second matched, the next statement is the second
            // section's first statement, and sections one and three are non-branching.
            return new BranchingPrecognitionAnalysis()
            {
                PrecognitiveNextStatementToExecute = section?.Statements.FirstOrDefault(),
                NonBranchingSyntaxNodes = statement.Sections.Except(section.Yield()).Cast<SyntaxNode>().ToImmutableArray(),
            };
        }

        private bool IsMatch(SwitchSectionSyntax section)
        {
            // A section matches if any statement in it, or any node nested in one, has been
            // reached.
            return section.Statements.SelectMany(st => st.DescendantNodesAndSelf()).Any(n => PredictOrchestrator.IsNodeReached(n));
        }

        protected override bool IsMethod(SyntaxNode node)
        {
            return base.IsMethod(node) || node is LocalFunctionStatementSyntax ;
        }

        protected override SyntaxList<StatementSyntax> GetMethodOrBlockStatements(SyntaxNode syntaxNode)
        {
            SyntaxList<StatementSyntax> syntax = base.GetMethodOrBlockStatements(syntaxNode);
            // The local-function fallback applies only when the base returns no statements. An
            // expression-bodied local function has a null Body, so the empty list is returned.
            if(!syntax.Any())
            {
                var localFunction = syntaxNode as LocalFunctionStatementSyntax;
                if (localFunction?.Body != null)
                {
                    return localFunction.Body.Statements;
                }
            }
            return syntax;
        }


    }
}
