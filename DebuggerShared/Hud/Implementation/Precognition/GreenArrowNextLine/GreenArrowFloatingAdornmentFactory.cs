/*
 * Shared MEF part that creates the next-line green arrow floating adornment, built as a new
 * GreenArrowView with no view model.
 */
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using DebuggerShared.Hud.Floating;
using DebuggerShared.Services;

namespace DebuggerShared.Hud.Implementation.Precognition.GreenArrowNextLine
{
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	[SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Local")]
	internal class GreenArrowFloatingAdornmentFactory : FloatingAdornmentFactory
	{
		protected override FrameworkElement CreateView()
		{
			return new GreenArrowView();
		}

		protected override ObservableObject CreateViewModel(VisualizationTarget visualizationTarget)
		{
			// The arrow view gets no view model from this factory; null is returned for every
			// visualization target.
			return null;
		}
	}
}
