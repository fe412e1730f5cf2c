/*
 * Computes debugger values for one statement and publishes them as a StatementVisualizationResult.
 * ObtainResults may first rewrite the statement and semantic model. It then reads post-execution
 * values through a syntax walker and runs GetResult as a task tied to a per-file cancellation
 * token. Subscribers get the result through ValuesObtained, raised on the synchronization context
 * that called ObtainResults, while the statement tracer receives a sanitized copy.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Extension_Methods.Helpers.Simplify;
using DebuggerShared.Helpers;
using DebuggerShared.Helpers.Simplify;
using DebuggerShared.Hud;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using DebuggerShared.Visualizer.StatementsVisualization.Diagnostics;
using DebuggerShared.Visualizer.StatementsVisualization.Model;
using DebuggerShared.Visualizer.StatementsVisualization.Utils;
using Microsoft.VisualStudio.TextManager.Interop;
using SolvaVex.Infrastructure.Common.Services;
using ProfilingServerShared;
using SafeDebuggerShared.Helpers;

namespace DebuggerShared.Visualizer.StatementsVisualization
{
    public class SimplifyResultsObtainer
    {
        private readonly ICollection<ExpressionWithValue> _preExecutionVariableValues;
        private readonly DebuggerMethodCallCollector _callCollector;
        /// <summary>
        /// Not readonly: ObtainResults replaces it with the model returned by the tree rewrite, and
        /// the later support check uses that replacement.
        /// </summary>
        private SemanticModel _semanticModel;
        private readonly SimplifyStatementTracer _tracer;
        private readonly SideEffectAnalyzer _sideEffectAnalyzer;
        private readonly DebuggerStateCancellationTokenSource _cancellationTokenSource;
        private readonly ConflictingDebuggerOptionsManager _conflictingDebuggerOptionsManager;
        private readonly ILanguageServiceVersionSpecific _languageService;
        private readonly SimplifySanitizer _simplifySanitizer;
        /// <summary>
        /// Created in ObtainResults and shared by the tree rewrite and the value binder, so both
        /// work with the same rewriter.
        /// </summary>
        private IPreFevvRewriter _preFevvRewriter;


        public event EventHandler<ValuesObtainedEventArgs> ValuesObtained;

        /// <summary>
        /// Captured once at construction as the last active code view; later focus changes do not
        /// update it.
        /// </summary>
        public IVsTextView ViewToDrawOn { get; private set; }
        /// <summary>
        /// Starts as the statement to execute; ObtainResults replaces it with the rewritten node,
        /// so later reads, including StartOfStatement, see the rewritten one.
        /// </summary>
        public SyntaxNode SyntaxNode { get; private set; }

        public DebuggerPosition StartOfStatement
        {
            get { return SyntaxNode.GetLocation().GetLineSpan().StartLinePosition; }
        }

        internal SimplifyResultsObtainer(
            SemanticModel semanticModel,
            SyntaxNode nextStatementToExecute,
            DebuggerMethodCallCollector callCollector,
            ICollection<ExpressionWithValue> preExecutionVariableValues,
            SimplifyStatementTracer tracer,
            SideEffectAnalyzer sideEffectAnalyzer,
            DebuggerStateCancellationTokenSource cancellationTokenSource,
            ConflictingDebuggerOptionsManager conflictingDebuggerOptionsManager,
            ILanguageServiceFactory factory)
        {            
            // Both fields cast the factory's service to ILanguageServiceVersionSpecific, so a
            // service of another type fails here with InvalidCastException.
            _languageService = (ILanguageServiceVersionSpecific) factory.GetOrCreate();
            _simplifySanitizer = ((ILanguageServiceVersionSpecific)factory.GetOrCreate()).GetOrCreateSimplifySanitizer();
            _semanticModel = semanticModel;
            _callCollector = callCollector;
            _preExecutionVariableValues = preExecutionVariableValues;
            _tracer = tracer;
            _sideEffectAnalyzer = sideEffectAnalyzer;
            _cancellationTokenSource = cancellationTokenSource;
            _conflictingDebuggerOptionsManager = conflictingDebuggerOptionsManager;
            SyntaxNode = nextStatementToExecute;
            ViewToDrawOn = VisualStudioServices.VsTextManager.GetLastActiveCodeView();            
        }

        public bool IsStatementSupported(out string failureReason)
        {            
            return new SimplifyStatementChecker(_semanticModel).IsSupported(SyntaxNode, out failureReason);            
        }

        public bool ShouldShowSimplify()
        {
            return ShouldShowSimplify(SyntaxNode);
        }

        public static bool ShouldShowSimplify(SyntaxNode syntaxNode)
        {
            if (syntaxNode == null)
            {
                return false;
            }
            
            // Rejects the collection expression of a foreach: in foreach (var x in items), the
            // node items returns false, while the foreach statement itself falls through to true.
            if (syntaxNode.Parent is ForEachStatementSyntax && ((ForEachStatementSyntax)syntaxNode.Parent).Expression == syntaxNode)
            {
                return false;
            }

            // Field declarations are excluded; any other non-null node returns true, even one the
            // statement checker later reports as unsupported.
            if (syntaxNode is FieldDeclarationSyntax)
            {
                return false;
            }
            
            return true;
        }

        private void TraceResultsIfDebugBuild(StatementVisualizationResult result)
        {
            if (_tracer.ShouldTraceStatement())
            {
                _tracer.DumpStatement(SyntaxNode, result);
            }
        }

        public void ObtainResults()
        {
            if (!ShouldShowSimplify())
            {
                return;
            }

            // Kept before the rewrite so that the binder can relate values to the node as it was
            // before rewriting.
            SyntaxNode originalPlace = SyntaxNode;

            _preFevvRewriter = _languageService.CreatePreFindExpressionValuesVisitorRewriter(_semanticModel);
            
            // Item1 is the node to visualize and Item2 its semantic model; both replace the
            // fields, so everything after this works on the rewritten tree.
            var rewriteResult = SimplifyVisualizationController.RewriteTreeIfNeccessary(SyntaxNode, _semanticModel, _preFevvRewriter);
            SyntaxNode = rewriteResult.Item1;
            _semanticModel = rewriteResult.Item2;

            // In the lite version with tracing off, the visitor shares the per-file token that
            // also governs the task; otherwise CancellationToken.None leaves the visitor itself
            // uncancellable, though the task still uses the per-file token.
            var lifeTime = FeatureToggle.IsRunningLiteVersion && !_tracer.ShouldTraceStatement() ?
                _cancellationTokenSource.GetToken(SyntaxNode.SyntaxTree.FilePath) :
                System.Threading.CancellationToken.None; //if we're running in the light version and tracing is on, we don't want to be affected by the user's quick debugger clicks

            // Post-execution values are read here, synchronously on the calling thread and before
            // the task exists, by walking the rewritten SyntaxNode.
            FindExpressionValuesVisitor visitor = _languageService.CreateSimplifyFindExpressionValuesVisitor(
                lifeTime,
                _semanticModel,
                VisualStudioServices.DteDebugger,
                new ExpressionValueBinder(originalPlace, _preExecutionVariableValues, GetPostExecutionVariableValues(_languageService), _preFevvRewriter),
                new CollectedInvocationsResultObtainer(_callCollector, _languageService),
                _sideEffectAnalyzer);

            // Read on the calling thread before the task starts, so GetResult sees the conflict
            // state as it was when ObtainResults was called.
            bool isConflictDetected = _conflictingDebuggerOptionsManager.IsConflictDetected();

            Func<StatementVisualizationResult> getResult =
                () => GetResult(visitor, isConflictDetected);
            

            var task = new System.Threading.Tasks.Task<StatementVisualizationResult>(getResult, _cancellationTokenSource.GetToken(SyntaxNode.SyntaxTree.FilePath));
            // NotOnCanceled skips PublishResult when the token cancels the task. The continuation
            // is scheduled on the caller's synchronization context, so ObtainResults needs a
            // thread that has one, or FromCurrentSynchronizationContext throws
            // InvalidOperationException.
            task.ContinueWith(PublishResult, _cancellationTokenSource.GetToken(SyntaxNode.SyntaxTree.FilePath), TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.FromCurrentSynchronizationContext());
            if (_tracer.ShouldTraceStatement())
            {
                //When we're benchmarking, we want the task to be completed synchronously, so we won't get a published result before we're done
                task.RunSynchronously();
                return;    
            }
            
            task.Start();
        }

        private ICollection<ExpressionWithValue> GetPostExecutionVariableValues(ILanguageServiceVersionSpecific languageService)
        {
            var collector = new CollectPostExecutionVariableValuesVisitor(languageService);
            // Walks the current, possibly rewritten, SyntaxNode and returns one entry for each
            // declarator, each ref or out argument and each standalone this the walker finds.
            collector.Visit(SyntaxNode);
            return collector.Results;
        }

        private void PublishResult(System.Threading.Tasks.Task<StatementVisualizationResult> t)
        {
            TraceResultsIfDebugBuild(SanitizeExpressionValues(t.Result));
            // Only a completed, non-faulted, non-cancelled task raises ValuesObtained, and the
            // event carries the unsanitized result; the tracer got the sanitized copy above.
            if (!t.IsCompleted || t.IsFaulted || t.IsCanceled)
            {
                return;
            }
            ValuesObtained.Raise(this, new ValuesObtainedEventArgs(t.Result));
        }

        private StatementVisualizationResult GetResult(FindExpressionValuesVisitor visitor, bool isConflictDetected)
        {
            // The conflict is checked first: it returns a result flagged
            // IsMissingDueToConflictingDebuggerOptions without checking support or evaluating
            // anything.
            if (isConflictDetected)
            {
                return new StatementVisualizationResult(SyntaxNode)
                {
                    IsMissingDueToConflictingDebuggerOptions = true
                };
            }

            string failureReason;
            // An unsupported statement yields Succeeded false with the checker's reason, and the
            // visitor does not run.
            if (!IsStatementSupported(out failureReason))
            {
                return new StatementVisualizationResult(SyntaxNode)
                {
                    Succeeded = false, 
                    FailureReason = failureReason
                };
            }
            
            return visitor.FindValues(SyntaxNode);
        }

        private StatementVisualizationResult SanitizeExpressionValues(StatementVisualizationResult result)
        {
            // Copies only Succeeded, FailureReason, sanitized expression values and unevaluated
            // nodes into a new result; other properties such as
            // IsMissingDueToConflictingDebuggerOptions keep the new object's defaults.
            var sanitizedResult = new StatementVisualizationResult(result.ExpressionBeingVisualized)
            {
                Succeeded = result.Succeeded,
                FailureReason = result.FailureReason
            };

            sanitizedResult.ExpressionValues.AddRange(_simplifySanitizer.GetSanitizedExpressionValues(result.ExpressionValues));
            sanitizedResult.UnevaluatedNodes.AddRange(result.UnevaluatedNodes);

            return sanitizedResult;
        }
    }

    /// <summary>
    /// Collects the debugger's current values for variables declared in a statement, for ref and
    /// out arguments and for standalone this expressions, evaluating each by its source text.
    /// </summary>
    internal class CollectPostExecutionVariableValuesVisitor : CSharpSyntaxWalker
    {
        private readonly ILanguageServiceVersionSpecific _languageService;
        public ICollection<ExpressionWithValue> Results { get; set; }
        private readonly VsSDKExpressionEvaluator _evaluator;

        public CollectPostExecutionVariableValuesVisitor(ILanguageServiceVersionSpecific languageService, SyntaxWalkerDepth depth = SyntaxWalkerDepth.Node)
            : base(depth)
        {
            _languageService = languageService;
            _evaluator = new VsSDKExpressionEvaluator();
            Results = new List<ExpressionWithValue>();
        }

        /// <summary>
        /// Left empty, so a switch statement and everything inside it is skipped and contributes no
        /// values.
        /// </summary>
        public override void VisitSwitchStatement(SwitchStatementSyntax node)
        {
        }

        /// <summary>
        /// Children are visited first, so entries found inside the initializer are added before the
        /// declarator itself; for int x = 5, the text x is evaluated.
        /// </summary>
        public override void VisitVariableDeclarator(VariableDeclaratorSyntax node)
        {
            base.VisitVariableDeclarator(node);
            Results.Add(new ExpressionWithValue(node, Evaluate(node.Identifier)));
        }

        public override void VisitArgument(ArgumentSyntax node)
        {
            base.VisitArgument(node);
            // By-value arguments are ignored; for a ref or out argument, the language service's
            // syntax utilities supply the identifier that is evaluated.
            if (node.RefOrOutKeyword.IsKind(SyntaxKind.OutKeyword) || node.RefOrOutKeyword.IsKind(SyntaxKind.RefKeyword))
            {
                SyntaxNodeOrToken identifier = _languageService.GetOrCreateRoslynSyntaxUtils().GetDeclarationExpressionIdentifier(node.Expression);
                Results.Add(new ExpressionWithValue(node, Evaluate(identifier)));
            }
        }

        public override void VisitThisExpression(ThisExpressionSyntax node)
        {
            base.VisitThisExpression(node);

            // A this used as the target of a member access, as in this.Name, is skipped; a
            // standalone this, such as one passed as an argument, is evaluated.
            if (node.Parent is MemberAccessExpressionSyntax)
            {
                return;
            }

            Results.Add(new ExpressionWithValue(node, Evaluate(node)));
        }

        private IDataValue Evaluate(SyntaxNodeOrToken nodeOrToken)
        {
            // ToString on a Roslyn node or token gives its text without surrounding trivia, so the
            // bare source text is what gets evaluated.
            return _evaluator.EvaluateExpression(nodeOrToken.ToString());
        }
    }
}
