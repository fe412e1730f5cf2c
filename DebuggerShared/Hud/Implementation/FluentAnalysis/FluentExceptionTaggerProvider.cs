/*
 * Registers an inter-line tagger provider for primary document views with code content. It is
 * exported both as itself and as IViewTaggerProvider and produces InterLineAdornmentTag tags.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Hud.InterLine;
using InterLineAdornmentTag = DebuggerShared.Hud.InterLine.InterLineAdornmentTag;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;

namespace DebuggerShared.Hud.Implementation.FluentAnalysis
{
    [TextViewRole(PredefinedTextViewRoles.PrimaryDocument)]
    [Export]
    [Export(typeof(IViewTaggerProvider))]
    [TagType(typeof(InterLineAdornmentTag))]
    [ContentType("code")]
    internal class FluentExceptionTaggerProvider : InterLineHudTaggerProvider
    {
        /// <summary>
        /// This key is passed to InterLineHudTaggerProvider to name this provider's layer of
        /// inter-line tags.
        /// </summary>
        private const string Key = "FluentException";

        public FluentExceptionTaggerProvider() : base(Key)
        {
        }
    }
}
