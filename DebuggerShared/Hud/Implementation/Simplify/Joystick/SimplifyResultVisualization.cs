/*
 * Floating visualization for Simplify results, built from its adornment factory and manager
 * factory, placing each adornment at the left of the line's first non-whitespace character.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Hud.Floating;
using DebuggerShared.Hud.Implementation.Simplify.Lens;

namespace DebuggerShared.Hud.Implementation.Simplify.Joystick
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class SimplifyResultVisualization : FloatingVisualization
    {
        [ImportingConstructor]
        protected SimplifyResultVisualization(OpenTextViewCollection openTextViewCollection, SimplifyResultAdornmentFactory adornmentFactory, SimplifyResultAdornmentManagerFactory adornmentManagerFactory) : base(openTextViewCollection, adornmentFactory, adornmentManagerFactory)
        {
        }

        protected override FloatingPositioning FloatingPositioning => FloatingPositioning.LeftOfFirstNonWhitepsaceCharacter;

        /// <summary>
        /// Shifts the adornment 3 units further left of that anchor, with no vertical shift.
        /// </summary>
        protected override double HorizontalOffset => -3;

        protected override double VerticalOffset => 0;
    }
}
