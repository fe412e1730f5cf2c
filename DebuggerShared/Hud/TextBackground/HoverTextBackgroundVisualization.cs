/*
 * Produces the tags that paint hover and selection backgrounds. Each of the two shared MEF parts
 * fixes its tag position in the constructor, so its tags land on the Hover or Selected adornment
 * layer. Every tag it builds has full opacity, text-only coverage and a brush looked up in the
 * application's theme resources. Unlike the true and false visualizations, these take no view
 * model repository, so their opacity does not vary with the data.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Media;
using DebuggerShared.Hud.Implementation.Simplify;
using DebuggerShared.Services.ErrorNotification;
using Brushes = System.Windows.Media.Brushes;

namespace DebuggerShared.Hud.TextBackground
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class HoverTextBackgroundVisualization : HudVisualization<TextBackgroundTag>
    {
        /// <summary>
        /// The border is drawn fully opaque, hiding whatever lower layers paint beneath the covered
        /// text.
        /// </summary>
        private const double MaxOpacity = 1;

        private readonly TextBackgroundTag.TextBackgroundTagPosition _tagPosition;

        [ImportingConstructor]
        public HoverTextBackgroundVisualization(OpenTextViewCollection openTextViewCollection, HoverTextBackgroundTaggerFactory visualizationProvider) : base(openTextViewCollection, visualizationProvider)
        {
            // A failure here is only logged, without showing the error UI, so the constructor
            // still completes and composition goes on.
            try
            {
                _tagPosition = TextBackgroundTag.TextBackgroundTagPosition.Hover;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        protected override TextBackgroundTag CreatePayload(VisualizationTarget target)
        {
            return new TextBackgroundTag(GetBrush(), MaxOpacity, this.TextBackgroundOptions, _tagPosition);
        }

        /// <summary>
        /// Virtual so a subclass can widen the coverage; CoverTextItself makes the manager size the
        /// border to the tag's span and the text height.
        /// </summary>
        public virtual TextBackgroundOptions TextBackgroundOptions
        {
            get { return TextBackgroundOptions.CoverTextItself; }
        }

        private Brush GetBrush()
        {
            // The hard cast throws if the resource stored under this key is not a Brush.
            return (Brush)Application.Current.Resources[Themes.ThemeResourcesLink.LinqBreadCrumbButtonBackgroundBrushKey];
        }
    }

    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class SelectedTextBackgroundVisualization : HudVisualization<TextBackgroundTag>
    {
        private const double MaxOpacity = 1;

        private readonly TextBackgroundTag.TextBackgroundTagPosition _tagPosition;
        [ImportingConstructor]
         public SelectedTextBackgroundVisualization(OpenTextViewCollection openTextViewCollection, SelectedTextBackgroundTaggerFactory visualizationProvider) : base(openTextViewCollection, visualizationProvider)
        {
            try
            {
                _tagPosition = TextBackgroundTag.TextBackgroundTagPosition.Selected;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        protected override TextBackgroundTag CreatePayload(VisualizationTarget target)
        {
            return new TextBackgroundTag(GetBrush(), MaxOpacity, this.TextBackgroundOptions, _tagPosition);
        }

        public virtual TextBackgroundOptions TextBackgroundOptions
        {
            get { return TextBackgroundOptions.CoverTextItself; }
        }

        private Brush GetBrush()
        {
            return (Brush)Application.Current.Resources[Themes.ThemeResourcesLink.LinqBreadCrumbButtonBackgroundSelectedBrushKey];
        }
    }
}
