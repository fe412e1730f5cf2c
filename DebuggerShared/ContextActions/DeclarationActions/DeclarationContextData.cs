/*
 * Describes a member declaration the caret is on for declaration actions: the syntax node, its
 * name and its document path. The enclosing types and static-ness are worked out from the syntax
 * tree each time they are read, not cached.
 */
using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Visualizer.Factory;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;
using static DebuggerShared.Roslyn.RoslynSyntaxExtensions;
using DebuggerShared.Roslyn;

namespace DebuggerShared.ContextActions.DeclarationActions
{
    public class DeclarationContextData : ContextData
    {
        /// <summary>
        /// Every instance is tagged with the DeclarationAction context kind; the public constructor
        /// reaches the base only through this one.
        /// </summary>
        private DeclarationContextData() : base(SolvaVexContext.DeclarationAction)
        {
        }

        public DeclarationContextData(MemberDeclarationSyntax declaration, string name, string documentFullPath)
            : this()
        {
            Name = name;
            Declaration = declaration;
            DocumentFullPath = documentFullPath;
        }

        public string Name { get; private set; }

        public MemberDeclarationSyntax Declaration { get; private set; }

        /// <summary>
        /// Unlike Name and Declaration, this can be reassigned after construction.
        /// </summary>
        public string DocumentFullPath { get; set; }

        /// <summary>
        /// Returns the innermost enclosing type, or null when the declaration has no type ancestor.
        /// </summary>
        public TypeDeclarationSyntax ContainingType
        {
            get { return ContainingTypes.FirstOrDefault(); }
        }

        public IEnumerable<TypeDeclarationSyntax> ContainingTypes
        {
            // Ancestors walks outward, so for a method in Inner nested in Outer this yields Inner,
            // then Outer.
            get { return Declaration.Ancestors().OfType<TypeDeclarationSyntax>(); }
        }

        public bool IsStatic
        {
            // Only checks for a literal static modifier token on the declaration itself.
            get { return Declaration.GetModifiers().HasToken(SyntaxKind.StaticKeyword); }
        }
    }
}
