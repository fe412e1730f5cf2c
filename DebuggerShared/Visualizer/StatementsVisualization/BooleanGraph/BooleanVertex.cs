/*
 * Represents one node of a boolean expression graph: a syntax node with its evaluated value (null
 * when unknown), a side-effect flag, and highlight state that raises change notifications for
 * binding. To decide whether a simplify box is shown, it asks the owning graph for its children
 * and the expression view model for its green and red node sets and the expression being
 * visualized. Its highlight command passes the vertex to that view model as the active one.
 */
using System.Linq;
using DebuggerShared.Helpers;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.StatementsVisualization.Model;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace DebuggerShared.Visualizer.StatementsVisualization.BooleanGraph
{
    public class BooleanVertex : ObservableObject
    {
        private readonly SimplifyTree _graph;
        private readonly CompleteExpressionViewModel _cevm;
        private bool _isActiveVertex = false;
        private bool _isInCurrentPath = false;
        public string NodeText { get; private set; }
        public bool? BooleanValue { get; private set; }
        public bool HasSidefEffects { get; private set; }
        public SyntaxNode SyntaxNode { get; private set; }

        public bool IsActiveVertex
        {
            get { return _isActiveVertex; }
            set
            {
                // Returning on an unchanged value keeps PropertyChanged from firing when nothing
                // changed.
                if (value.Equals(_isActiveVertex))
                {
                    return;
                }
                _isActiveVertex = value;
                RaisePropertyChanged("IsActiveVertex");
            }
        }

        public bool IsInCurrentPath
        {
            get { return _isInCurrentPath; }
            set
            {
                if (value.Equals(_isInCurrentPath))
                {
                    return;
                }
                _isInCurrentPath = value;
                RaisePropertyChanged("IsInCurrentPath");
            }
        }
        public string Tooltip
        {
            get
            {
                return SyntaxNode.ToString();
            }
        }

        public BooleanVertex(SimplifyTree graph, bool? booleanValue, bool hasSidefEffects, SyntaxNode syntaxNode, CompleteExpressionViewModel cevm)
        {
            _graph = graph;
            _cevm = cevm;
            // A binary node shows its operator, for example "&&" for a && b; any other node shows
            // a single space.
            NodeText = GetNodeText(syntaxNode);
            BooleanValue = booleanValue;
            HasSidefEffects = hasSidefEffects;
            SyntaxNode = syntaxNode;
            HighlightNodeCommand = new RelayCommand(o => ActivateNode());
            // Executing this command does nothing.
            ClearHighlightsCommand = new RelayCommand(a => { });
        }

        /// <summary>
        /// Returns true whenever the node has side effects or no known value. Otherwise it is true
        /// only if some child has a known value, the node is in neither the green nor the red set,
        /// and it is not the expression being visualized.
        /// </summary>
        public bool ShouldShowSimplifyBox()
        {
            if (!HasSidefEffects && BooleanValue.HasValue)
            {
                return _graph.GetChildren(this).Any(vx => vx.BooleanValue.HasValue) &&
                       !_cevm.GreenNodes.Contains(this) && !_cevm.RedNodes.Contains(this) &&
                       !IsRepresentedBySimplifyResultVisualization();
            }
            return true;
        }

        private bool IsRepresentedBySimplifyResultVisualization()
        {
            return SyntaxNode.Equals(_cevm.ExpressionBeingVisualized);
        }

        private string GetNodeText(SyntaxNode syntaxNode)
        {
            if (syntaxNode is BinaryExpressionSyntax)
            {
                return ((BinaryExpressionSyntax)syntaxNode).OperatorToken.ToString();
            }
            return " ";
        }
        public RelayCommand ClearHighlightsCommand { get; set; }

        public RelayCommand HighlightNodeCommand { get; set; }

        public bool IsUnevaluated { get; set; }
        public bool IsLogicalBinaryExpression
        {
            // Because NodeText is an operator only for binary nodes, this is true only for binary
            // && and || expressions.
            get { return NodeText == "&&" || NodeText == "||"; }
        }

        public bool HasInterlineValue { get; set; }

        private void ActivateNode()
        {
            _cevm.SetActiveVertex(this);
        }

        public override string ToString()
        {
            // For example "&&-True"; a null value formats as empty, giving "&&-".
            return string.Format("{0}-{1}", NodeText, BooleanValue);
        }
    }
}
