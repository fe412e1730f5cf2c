/*
 * Builds inter-line panel tags for targets through the adornment factory and shows them in views
 * through the tagger provider given to the base class.
 */
using Microsoft.VisualStudio.Text.Editor;
using DataValueSharedInterfaces;
using DebuggerShared.Hud.Implementation.Identifier;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.Suspendables;

namespace DebuggerShared.Hud.InterLine
{

public abstract class InterlineVisualization : HudVisualization<InterLineAdornmentTag>
{
    private readonly InterlineAnnotationAdornmentFactory _adornmentFactory;

    protected InterlineVisualization(
        OpenTextViewCollection openTextViewCollection, 
        InterlineAnnotationAdornmentFactory adornmentFactory,
        InterLineHudTaggerProvider taggerProvider)
        : base(openTextViewCollection, taggerProvider)
    {
        _adornmentFactory = adornmentFactory;
    }

    protected override InterLineAdornmentTag CreatePayload(VisualizationTarget target)
    {
        // The method itself is passed, so the factory can ask for each view model whether the
        // panel may use less vertical space.
        return _adornmentFactory.CreateTag(target, CanConserveVerticalSpace);
    }

    /// <summary>
    /// Returns true for every view model, and subclasses override it to refuse.
    /// </summary>
    protected virtual bool CanConserveVerticalSpace(ObservableObject viewModel)
    {
        return true;
    }
}
}
