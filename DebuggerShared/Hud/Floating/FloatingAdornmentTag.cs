/*
 * Carries what a floating adornment factory hands to FloatingAdornmentManager.Visualize: the
 * element, its placement mode, offsets, drag flag, anchor and an optional removal callback.
 */
using System.Windows;

namespace DebuggerShared.Hud.Floating
{
    internal class FloatingAdornmentTag
    {
        public FloatingAdornmentTag(double offset, UIElement element, FloatingPositioning floatingPositioning,
            FloatingAdornmentRemovalCallback removalCallback = null)
        {
            Offset = offset;
            Element = element;
            FloatingPositioning = floatingPositioning;
            RemovalCallback = removalCallback;
            // Collision handling stays off unless a caller sets ColisionBehavior to MoveUp.
            ColisionBehavior = ColisionBehavior.DoNothing;
        }

        #region Properties

        public double Offset { get; private set; }
        public UIElement Element { get; private set; }
        public FloatingPositioning FloatingPositioning { get; private set; }
        public ColisionBehavior ColisionBehavior { get; set; }
        public FloatingAdornmentRemovalCallback RemovalCallback { get; private set; }
        public double HorizontalOffset { get; set; }
        public bool AllowMouseDragRepositioning { get; set; }
        public AnchorTarget AnchorTarget { get; set; }
        /// <summary>
        /// Mirrors the drag flag, so a draggable adornment keeps its X after its first placement.
        /// </summary>
        public bool DoNotReposition { get { return AllowMouseDragRepositioning; } }
        #endregion Properties
    }
}
