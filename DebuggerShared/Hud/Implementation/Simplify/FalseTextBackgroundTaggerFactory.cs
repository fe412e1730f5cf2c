/*
 * Exports a text background tagger provider for code content, built on the shared
 * TextBackgroundTaggerFactory base with the key FalseTextBackground.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Hud.TextBackground;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;

namespace DebuggerShared.Hud.Implementation.Simplify
{
    [Export]
    [Export(typeof(IViewTaggerProvider))]
    [ContentType("code")]
    [TagType(typeof(TextBackgroundTag))]
    class FalseTextBackgroundTaggerFactory : TextBackgroundTaggerFactory
    {
        private const string key = "FalseTextBackground";

        /// <summary>
        /// The literal passed here is the key the base class receives.
        /// </summary>
        public FalseTextBackgroundTaggerFactory() : base("FalseTextBackground")
        {
            
        }
    }
}
