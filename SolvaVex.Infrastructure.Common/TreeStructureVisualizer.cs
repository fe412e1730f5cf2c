/*
 * Turns a C# syntax tree into text that lists each node's runtime type name on its own line,
 * indented four spaces per level of depth; a file holding just class C {} gives
 * CompilationUnitSyntax, then ClassDeclarationSyntax indented once. The walker uses its default
 * depth, so tokens and trivia are not listed.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace SolvaVex.Infrastructure.Common
{
    public class TreeStructureVisualizer : CSharpSyntaxWalker
    {
        /// <summary>
        /// Shared by Visualize and Visit: Visualize creates a new builder for each call, so Visit
        /// must not run before Visualize, and one instance cannot serve two calls at once.
        /// </summary>
        StringBuilder _builder;
        int _indent;

        // Called for each node we visit. Adds however many spaces we're at * 4 to our builder,
        // then adds the name of the node (Type is used here), and then continues with the
        // subnodes through the base method.
        public override void Visit(SyntaxNode node)
        {
            // Add our spaces
            for (int i = 0; i < _indent; i++)
            {
                _builder.Append("    ");
            }

            // Increase our indent scope
            _indent++;

            // Get our node type name
            _builder.AppendLine(node.GetType().Name);

            // Continue visiting subnodes
            base.Visit(node);

            // Decrease our indent scope
            _indent--;
        }

        public string Visualize(SyntaxTree tree)
        {
            // Set our builder
            _builder = new StringBuilder();

            // Process the tree (this will call into the above Visit method)
            Visit(tree.GetRoot());

            // Return the tree structure
            return _builder.ToString();
        }
    }
}
