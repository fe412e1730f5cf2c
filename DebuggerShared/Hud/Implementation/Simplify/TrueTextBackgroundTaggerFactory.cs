/*
 * Exports a text background tagger provider for code content, built on the shared
 * TextBackgroundTaggerFactory base with the key TrueTextBackground.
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
    class TrueTextBackgroundTaggerFactory : TextBackgroundTaggerFactory
    {
        private const string key = "TrueTextBackground";

        /// <summary>
        /// The literal passed here is the key the base class receives.
        /// </summary>
        public TrueTextBackgroundTaggerFactory() : base("TrueTextBackground")
        {
            
        }
    }
}
