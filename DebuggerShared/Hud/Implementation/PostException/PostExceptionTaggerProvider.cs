/*
 * Registers an editor tagger provider that produces InterLineAdornmentTag tags for code in primary
 * document views; all of its setup is the key it passes to InterLineHudTaggerProvider.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Hud.InterLine;
using InterLineAdornmentTag = DebuggerShared.Hud.InterLine.InterLineAdornmentTag;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;

namespace DebuggerShared.Hud.Implementation.PostException
{
    [Export(typeof(IViewTaggerProvider))]
    [ContentType("code")]
    [TextViewRole(PredefinedTextViewRoles.PrimaryDocument)]
    [Export]
    [TagType(typeof(InterLineAdornmentTag))]
    internal class PostExceptionTaggerProvider : InterLineHudTaggerProvider
    {
        /// <summary>
        /// Key handed to the base provider; it differs from the setter-breakpoint provider's key.
        /// </summary>
        private const string Key = "PostExceptionTagger";

        public PostExceptionTaggerProvider()
            : base(Key)
        {
        }
    }
}
