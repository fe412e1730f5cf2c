/*
 * Supplies floating adornment tags to the shared HUD visualization flow, asking the imported
 * factory for the element and choosing placement through overridable properties.
 */
using System.ComponentModel.Composition;
using System.Windows;
using DebuggerShared.Services.ErrorNotification;

namespace DebuggerShared.Hud.Floating
{
    internal class FloatingVisualization : HudVisualization<FloatingAdornmentTag>
    {
        private readonly FloatingAdornmentFactory _adornmentFactory;

        [ImportingConstructor]
        protected FloatingVisualization(OpenTextViewCollection openTextViewCollection, FloatingAdornmentFactory adornmentFactory, FloatingAdornmentManagerFactory adornmentManagerFactory)
            : base(openTextViewCollection, adornmentManagerFactory)
        {
            try
            {
                _adornmentFactory = adornmentFactory;
            }
            catch (System.Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        protected override FloatingAdornmentTag CreatePayload(VisualizationTarget target)
        {
            // HorizontalOffset goes in as the tag's Offset and VerticalOffset goes into the tag's
            // HorizontalOffset, and the manager then reads these as the entry's horizontal and
            // vertical offsets. With the defaults, Right mode puts the adornment 95 pixels past
            // the line end, at the line's text top.
            var tag = _adornmentFactory.Create(HorizontalOffset, target, FloatingPositioning);
            tag.HorizontalOffset = VerticalOffset;
            return tag;
        }

        protected virtual FloatingPositioning FloatingPositioning { get { return FloatingPositioning.Right; } }
        protected virtual double HorizontalOffset { get { return 95; } }
        protected virtual double VerticalOffset { get { return 0; } }
    }
}
