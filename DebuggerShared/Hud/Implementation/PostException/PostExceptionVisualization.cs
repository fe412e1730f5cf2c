/*
 * Connects the post-exception adornment factory and tagger provider to the open text views through
 * the base interline visualization, exported for MEF import.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Hud.Implementation.Identifier;
using DebuggerShared.Hud.InterLine;

namespace DebuggerShared.Hud.Implementation.PostException
{
    [Export]
    internal class PostExceptionVisualization : InterlineVisualization
    {

        [ImportingConstructor]
        public PostExceptionVisualization(PostExceptionAdornmentFactory adornmentFactory, OpenTextViewCollection openTextViewCollection, PostExceptionTaggerProvider taggerProvider)
            : base(openTextViewCollection, adornmentFactory, taggerProvider)
        {
        }

    }
}
