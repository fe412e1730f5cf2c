/*
 * The shortcuts window as a floating visualization. It uses the shortcuts adornment factory and
 * the manager factory above, and anchors at the bottom right of the view.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Hud.Floating;

namespace DebuggerShared.Hud.Implementation.Shortcut
{
    [Export]
    internal class ShortcutsVisualization : FloatingVisualization
    {
        [ImportingConstructor]
        public ShortcutsVisualization(ShortcutsAdornmentFactory adornmentFactory, OpenTextViewCollection openTextViewCollection, ShortcutsAdornmentManagerFactory adornmentManagerFactory)
          : base(openTextViewCollection, adornmentFactory, adornmentManagerFactory)
        {
        }

        protected override FloatingPositioning FloatingPositioning
        {
            get { return FloatingPositioning.BottomRight; }
        }

        /// <summary>
        /// Both offsets are 20, measured from the bottom-right anchor.
        /// </summary>
        protected override double HorizontalOffset
        {
            get { return 20; }
        }

        protected override double VerticalOffset
        {
            get { return 20; }
        }
    }
}
