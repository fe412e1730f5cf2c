/*
 * Four editor tagger providers for the "code" content type, each exported through MEF, each
 * producing TextBackgroundTag tags and each built on TextBackgroundTaggerFactory. Each class is
 * exported both under its own type and as IViewTaggerProvider, so other parts can import it
 * directly and the editor can also discover it. They differ only in the key string each one hands
 * to the base constructor.
 */
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;
using System.ComponentModel.Composition;
using DebuggerShared.Hud.TextBackground;

namespace DebuggerShared.Hud.Implementation.Simplify
{ 
    [Export]
    [Export(typeof(IViewTaggerProvider))]
    [ContentType("code")]
    [TagType(typeof(TextBackgroundTag))]
    internal class SelectedTextBackgroundTaggerFactory : TextBackgroundTaggerFactory
    { 
        /// <summary>
        /// The key passed to the base is the only thing that sets this factory apart from its three
        /// siblings.
        /// </summary>
        private const string key = "SelectedTextBackground";
        public SelectedTextBackgroundTaggerFactory() : base(key) { }
    }

    [Export]
    [Export(typeof(IViewTaggerProvider))]
    [ContentType("code")]
    [TagType(typeof(TextBackgroundTag))]
    internal class HideVisualStudioMarkerTaggerFactory : TextBackgroundTaggerFactory
    {
        private const string key = "HideVisualStudioMarker";
        public HideVisualStudioMarkerTaggerFactory() : base(key) { }
    }

    [Export]
    [Export(typeof(IViewTaggerProvider))]
    [ContentType("code")]
    [TagType(typeof(TextBackgroundTag))]
    internal class HighlightSimplifyBackgroundTaggerFactory : TextBackgroundTaggerFactory
    {
        private const string key = "HighlightSimplifyBackground";
        public HighlightSimplifyBackgroundTaggerFactory() : base(key) { }
    }

    [Export]
    [Export(typeof(IViewTaggerProvider))]
    [ContentType("code")]
    [TagType(typeof(TextBackgroundTag))]
    internal class HoverTextBackgroundTaggerFactory : TextBackgroundTaggerFactory
    {
        private const string key = "HoverTextBackground";
        public HoverTextBackgroundTaggerFactory() : base(key) { }
    }
}
