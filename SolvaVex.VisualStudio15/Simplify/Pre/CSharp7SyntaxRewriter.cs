/*
 * Rewrites C# 7 pattern syntax into older forms. In a binary expression whose left side is `x is T
 * name`, the left side becomes `x is T`, and later uses of `name` become `((T)x)`. Each produced
 * node gets a "csharp7" annotation holding a random number, and the old/new pair is recorded so
 * that GetOriginalNode can map a rewritten node back to the syntax it came from. The pattern
 * visitors store the tested expression, type and variable name in fields that VisitIdentifierName
 * reads afterwards, so the pattern must be visited before the code that uses its variable. After
 * most replacements UpdateSemanticModel rebuilds _model from a compilation holding the edited
 * tree, and RewriteIsNeeded tells callers whether a subtree contains any of the handled forms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using DebuggerShared.Extension_Methods.Helpers.Simplify;
using DebuggerShared.Roslyn;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Shared.Extensions;

namespace SolvaVex.VisualStudio15.Simplify.Pre
{
    internal class CSharp7SyntaxRewriter : CSharpSyntaxRewriter, IPreFevvRewriter
    {
        /// <summary>
        /// Kind used for every annotation added here; GetOriginalNode looks only at annotations of
        /// this kind.
        /// </summary>
        private const string annotationKind = "csharp7";

        /// <summary>
        /// Source of annotation data: each annotation gets a fresh Next() value written as text,
        /// and that text is what ties a rewritten node to its entry in _nodesMapping.
        /// </summary>
        private readonly Random _rand;

        /// <summary>
        /// Starts as the model passed in and is replaced by each UpdateSemanticModel call.
        /// </summary>
        private SemanticModel _model;

        /// <summary>
        /// Pattern state shared between visitors: the expression being tested, the pattern variable
        /// as an identifier (null when the designation is not a single variable), and the pattern
        /// type, which VisitIdentifierName combines into a cast.
        /// </summary>
        private ExpressionSyntax _originalExpressionIdentifier;
        private IdentifierNameSyntax _patternIdentifier;
        private TypeSyntax _patternType;
        /// <summary>
        /// Pairs of (node before rewrite, annotated node after rewrite), searched in insertion
        /// order by GetOriginalNode; every second item carries a csharp7 annotation.
        /// </summary>
        private readonly List<Tuple<SyntaxNode, SyntaxNode>> _nodesMapping;
        /// <summary>
        /// Cast expressions generated in place of pattern variables, exposed through
        /// IgnoredSyntaxRewritingGeneratedNodes.
        /// </summary>
        private readonly List<SyntaxNode> _ignoredNodes;

        public IEnumerable<SyntaxNode> IgnoredSyntaxRewritingGeneratedNodes => _ignoredNodes;

        /// <summary>
        /// Passing false to the base means structured trivia is not visited.
        /// </summary>
        public CSharp7SyntaxRewriter(SemanticModel model) : base(false)
        {
            _rand = new Random();
            _model = model;
            _nodesMapping = new List<Tuple<SyntaxNode, SyntaxNode>>();
            _ignoredNodes = new List<SyntaxNode>();
        }

        /// <summary>
        /// Records the pattern details but does not call the base visitor, so the parts inside are
        /// returned unchanged apart from the annotation on the whole node. When the pattern is not
        /// a declaration pattern, the type and identifier fields keep what earlier visits left in
        /// them.
        /// </summary>
        public override SyntaxNode VisitIsPatternExpression(IsPatternExpressionSyntax node)
        {
            _originalExpressionIdentifier = node.Expression;
            if (node.Pattern is DeclarationPatternSyntax pattern)
            {
                _patternType = pattern.Type;
                _patternIdentifier = pattern.Designation is SingleVariableDesignationSyntax designation
                    ? SyntaxFactory.IdentifierName(designation.Identifier)
                    : null;
            }

            var returnedNode = Annotate(node);
            MapNode(node, returnedNode);
            UpdateSemanticModel(node, returnedNode);
            return returnedNode;
        }

        public override SyntaxNode VisitDeclarationPattern(DeclarationPatternSyntax node)
        {
            _patternType = node.Type;
            _patternIdentifier = node.Designation is SingleVariableDesignationSyntax designation
                ? SyntaxFactory.IdentifierName(designation.Identifier)
                : null;
            // Unlike VisitIsPatternExpression, the children are visited before annotating.
            var returnedNode = Annotate(base.VisitDeclarationPattern(node));
            MapNode(node, returnedNode);
            UpdateSemanticModel(node, returnedNode);
            return returnedNode;
        }

        public override SyntaxNode VisitBinaryExpression(BinaryExpressionSyntax node)
        {
            // The base visit rewrites Left before Right, so for `o is Foo f && f.Bar` the left
            // side sets the pattern fields, and the `f` in Right has already become `((Foo)o)`
            // when this line returns.
            var visitNode = Annotate((BinaryExpressionSyntax) base.VisitBinaryExpression(node));
            
            MapNode(node, visitNode);
            if (!(visitNode.Left is IsPatternExpressionSyntax isPatternEx))
            {
                UpdateSemanticModel(node, visitNode);
                return visitNode;
            }

            if (!(isPatternEx.Pattern is DeclarationPatternSyntax syntax))
            {
                UpdateSemanticModel(node, visitNode);
                return visitNode;
            }

            // Drops the designation, so `o is Foo f` becomes `o is Foo` with the same tested
            // expression and type; whitespace is normalized with four-space indents and CRLF line
            // ends.
            var returnedNodeAsNode = SyntaxFactory.BinaryExpression(SyntaxKind.IsExpression, isPatternEx.Expression, syntax.Type).NormalizeWhitespace("    ", "\r\n");
            
            var returnedNodeAsAnnotated = Annotate(returnedNodeAsNode);
            // The new is-expression is mapped to the original left operand, so GetOriginalNode on
            // it yields the pattern form.
            MapNode(node.Left, returnedNodeAsAnnotated);
            // Update keeps the operator and the already rewritten right side; the outer node gets
            // a fresh annotation and a second mapping to the original binary expression.
            var returnedNode = Annotate(visitNode.Update(returnedNodeAsAnnotated, visitNode.OperatorToken, visitNode.Right));
            MapNode(node, returnedNode);
            UpdateSemanticModel(node, returnedNode);
            return returnedNode;
        }

        public override SyntaxNode VisitInvocationExpression(InvocationExpressionSyntax node)
        {
            var returnedNode = Annotate(base.VisitInvocationExpression(node));
            MapNode(node, returnedNode);
            UpdateSemanticModel(node, returnedNode);
            return returnedNode;
        }

        public override SyntaxNode VisitPrefixUnaryExpression(PrefixUnaryExpressionSyntax node)
        {
            var returnedNode = Annotate(base.VisitPrefixUnaryExpression(node));
            MapNode(node, returnedNode);
            UpdateSemanticModel(node, returnedNode);
            return returnedNode;
        }

        public override SyntaxNode VisitSwitchStatement(SwitchStatementSyntax node)
        {
            // Sets the tested expression for any pattern labels, then rewrites and annotates the
            // switch expression itself.
            _originalExpressionIdentifier = node.Expression;
            var expression = Annotate((ExpressionSyntax)Visit(node.Expression));
            MapNode(node.Expression, expression);
            UpdateSemanticModel(node.Expression, expression);

            var sections = new SyntaxList<SwitchSectionSyntax>();
            // Only the labels are visited; section statements are reused as they are, so
            // identifiers in them are not replaced.
            foreach (var section in node.Sections)
            {
                var labels = new SyntaxList<SwitchLabelSyntax>();
                foreach (var label in section.Labels)
                    labels = labels.Add((SwitchLabelSyntax)Visit(label));
                sections = sections.Add(section.Update(labels, section.Statements));
            }

            // The rebuilt switch statement is neither annotated nor added to _nodesMapping, so
            // GetOriginalNode returns it unchanged.
            SyntaxNode returnedNode = node.Update(node.SwitchKeyword, node.OpenParenToken, expression, node.CloseParenToken, node.OpenBraceToken, sections, node.CloseBraceToken);
            UpdateSemanticModel(node, returnedNode);
            return returnedNode;
        }

        public override SyntaxNode VisitCaseSwitchLabel(CaseSwitchLabelSyntax node)
        {
            // The case value gets the same kind of annotation Annotate would add, but it is not
            // visited, so names inside it stay as written.
            var newNode = node.Value.WithAdditionalAnnotations(new SyntaxAnnotation(annotationKind, _rand.Next().ToString()));
            MapNode(node.Value, newNode);
            var returnedNode = node.Update(node.Keyword, newNode, node.ColonToken);
            UpdateSemanticModel(node, returnedNode);
            return returnedNode;
        }

        public override SyntaxNode VisitIdentifierName(IdentifierNameSyntax node)
        {
            // Matching is by text: any identifier whose text equals the pattern variable's name is
            // replaced, whatever symbol it binds to.
            if (_patternIdentifier == null || node.ToString() != _patternIdentifier.ToString())
            {
                return base.VisitIdentifierName(node);
            }

            // The original tested expression is reused; with pattern `o is Foo f`, the identifier
            // `f` becomes `((Foo)o)`.
            var newNode = Annotate(_originalExpressionIdentifier);
            MapNode(node, newNode);

            var generatedNode = Annotate(SyntaxFactory.CastExpression(_patternType, newNode));
            // The cast is recorded before it is wrapped in parentheses, so the ignored list holds
            // the inner cast node.
            _ignoredNodes.Add(generatedNode);
            var parenNode = Annotate(SyntaxFactory.ParenthesizedExpression(generatedNode));
            MapNode(generatedNode, parenNode);
            UpdateSemanticModel(node, parenNode);
            return parenNode;
        }

        /// <summary>
        /// Returns a copy of node carrying a new csharp7 annotation; callers must use the returned
        /// node, because the argument is left as it was.
        /// </summary>
        private T Annotate<T>(T node) where T : SyntaxNode
        {
            return node.WithAdditionalAnnotations(new SyntaxAnnotation(annotationKind, _rand.Next().ToString()));
        }

        private void MapNode(SyntaxNode oldNode, SyntaxNode newNode)
        {
            _nodesMapping.Add(Tuple.Create(oldNode, newNode));
        }

        private void UpdateSemanticModel(SyntaxNode oldNode, SyntaxNode newNode)
        {
            var newCompilation = _model.Compilation;
            // oldNode is replaced in its own syntax tree, then UpdateCompilation is given _model's
            // tree and the current compilation by reference; the model for the new tree is read
            // from the compilation it returns through that reference.
            var newTree = oldNode.SyntaxTree.ReplaceNode(oldNode, ref newNode);
            newTree = newTree.UpdateCompilation(_model.SyntaxTree, ref newCompilation);
            _model = newCompilation.GetSemanticModel(newTree);
        }

        public SyntaxNode GetOriginalNode(SyntaxNode node)
        {
            // Only the first csharp7 annotation is read; a node without one is returned as is.
            var annotationData = node.GetAnnotations(annotationKind).FirstOrDefault()?.Data;
            if (annotationData == null)
            {
                return node;
            }

            // Finds the first recorded pair whose new node's first csharp7 annotation has the same
            // data and returns that pair's old node; if no pair matches, the node itself is
            // returned.
            var originalNode = _nodesMapping.Select(tuple => new { Annotation = tuple.Item2.GetAnnotations(annotationKind).FirstOrDefault(), OriginalNode = tuple.Item1 }).Where(item => item.Annotation.Data == annotationData).FirstOrDefault()?.OriginalNode;
            return originalNode ?? node;
        }

        public bool RewriteIsNeeded(SyntaxNode node)
        {
            // True when the subtree has a declaration pattern, an is-pattern expression, or an
            // `is` expression whose right side is a dotted name such as `x is Color.Red`.
            return node.DescendantNodesAndSelf().Any(n =>
                n is DeclarationPatternSyntax ||
                n is IsPatternExpressionSyntax ||
                (n is BinaryExpressionSyntax binEx &&
                 binEx.Kind() == SyntaxKind.IsExpression &&
                 binEx.Right is QualifiedNameSyntax));
        }
    }
}
