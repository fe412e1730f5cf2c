/*
 * Shared MEF part that combines the green arrow adornment factory and the next-line adornment
 * manager factory through the floating visualization base. It places the arrow to the left of the
 * first non-whitespace character of its line.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Hud.Floating;
using DebuggerShared.Visualizer.StatementsVisualization.Model;

namespace DebuggerShared.Hud.Implementation.Precognition.GreenArrowNextLine
{
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal class GreenArrowVisualization : FloatingVisualization
	{
		/// <summary>
		/// The body is empty: all behaviour comes from the base class and the overridden
		/// positioning properties.
		/// </summary>
		[ImportingConstructor]
		protected GreenArrowVisualization(OpenTextViewCollection openTextViewCollection, GreenArrowFloatingAdornmentFactory adornmentFactory, NextLinePrecognitionAdornmentManagerFactory adornmentManagerFactory)
			: base(openTextViewCollection, adornmentFactory, adornmentManagerFactory)
		{
		    
        }

        protected override FloatingPositioning FloatingPositioning => FloatingPositioning.LeftOfFirstNonWhitepsaceCharacter;

        /// <summary>
        /// These offsets, -3 horizontally and 0 vertically, are handed to the base positioning, so
        /// the arrow gets a small horizontal adjustment and none vertically.
        /// </summary>
        protected override double HorizontalOffset => -3;

        protected override double VerticalOffset => 0;
    }
}
