/*
 * Builds a floating adornment tag: it takes a pooled view or makes a new one, binds a view model
 * made for the target, and passes Cleanup as the tag's removal callback.
 */
using System.Windows;
using DebuggerShared.Hud.Implementation.Identifier;
using DebuggerShared.Services;

namespace DebuggerShared.Hud.Floating
{
    internal abstract class FloatingAdornmentFactory : AdornmentFactory
    {
        public virtual FloatingAdornmentTag Create(double offset, VisualizationTarget target, FloatingPositioning floatingPositioning)
        {
            var view = CreateViewOrGetFromPool();
            var viewModel = CreateViewModel(target);
            view.DataContext = viewModel;

            return new FloatingAdornmentTag(offset, view, floatingPositioning, Cleanup);
        }

    }
}
