/*
 * Shows the joystick adornments as floating visuals through the base FloatingVisualization. It
 * uses the joystick adornment factory for the views and the manager factory for each text view's
 * adornments. The overrides below set how the joysticks are positioned.
 */
namespace DebuggerShared.Hud.Implementation.Simplify.Joystick
{
    #region Using Directives

    using System.ComponentModel.Composition;
    using DebuggerShared.Hud.Floating;
    using Microsoft.VisualStudio.Text.Editor;
    using Microsoft.VisualStudio.Text.Formatting;
    using DebuggerShared.Visualizer;
    using DebuggerShared.Visualizer.StatementsVisualization.Model;
    #endregion

    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class SimplifyJoystickVisualization : FloatingVisualization
    {
        
        [ImportingConstructor]
        protected SimplifyJoystickVisualization(OpenTextViewCollection openTextViewCollection,
                                                SimplifyJoystickAdornmentFactory adornmentFactory,
                                                SimplifyJoystickAdornmentManagerFactory adornmentManagerFactory)
            : base(openTextViewCollection, adornmentFactory, adornmentManagerFactory)
        {
        }

        /// <summary>
        /// Uniform left translation, a horizontal offset of -15 and no vertical offset together set
        /// where each joystick sits relative to its expression.
        /// </summary>
        protected override FloatingPositioning FloatingPositioning { 
            get
            {
                return FloatingPositioning.UniformLeftTranslation;
            }
        }        
        protected override double HorizontalOffset => -15;
        protected override double VerticalOffset => 0;
    }
}
