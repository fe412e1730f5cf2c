/*
 * Declares five named editor adornment layers and hands them out per text view. The exported
 * AdornmentLayerDefinition fields carry only attributes. The editor reads their Order to stack the
 * layers above its TextMarker layer and below its selection layer, in the sequence HideYellow,
 * Background, Selected, Hover, Mark, so later layers paint over earlier ones.
 */
using System.ComponentModel.Composition;
using JetBrains.Annotations;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;

namespace DebuggerShared.Hud.TextBackground
{
	[Export]
	[TextViewRole(PredefinedTextViewRoles.Interactive)]
	[ContentType("text")]
	public class SolvaVexPredefinedAdornmentLayersFactory
	{
		public const string HideYellow = "SolvaVexHideYellowLayerName";
		public const string Background = "SolvaVexBackgroundLayerName";
		public const string Selected = "SolvaVexSelectedLayerName";
		public const string Hover = "SolvaVexHoverLayerName";
		public const string Mark = "SolvaVexMarkLayerName";

		/// <summary>
		/// Names of built-in editor layers, used only as ordering anchors; they must match the
		/// editor's own layer names exactly.
		/// </summary>
		private const string VisualStudioLineHighlighterZOrder = "TextMarker";
		private const string VisualStudioSelectionZOrder = "SelectionAndProvisionHighlight";

		/// <summary>
		/// Null is fine here: the field exists only to carry the export attributes.
		/// </summary>
		[Export]
		[Name(HideYellow)]
		[UsedImplicitly]
		[Order(After = VisualStudioLineHighlighterZOrder, Before = VisualStudioSelectionZOrder)]
		internal AdornmentLayerDefinition HideYellowAdornmentLayer = null;

		[Export]
		[Name(Background)]
		[UsedImplicitly]
		[Order(After = HideYellow, Before = VisualStudioSelectionZOrder)]
		internal AdornmentLayerDefinition BackgroundAdornmentLayer = null;

		[Export]
		[Name(Selected)]
		[UsedImplicitly]
		[Order(After = Background, Before = VisualStudioSelectionZOrder)]
		internal AdornmentLayerDefinition SelectedAdornmentLayer = null;

		[Export]
		[Name(Hover)]
		[UsedImplicitly]
		[Order(After = Selected, Before = VisualStudioSelectionZOrder)]
		internal AdornmentLayerDefinition HoverAdornmentLayer = null;

		[Export]
		[Name(Mark)]
		[UsedImplicitly]
		[Order(After = Hover, Before = VisualStudioSelectionZOrder)]
		internal AdornmentLayerDefinition MarkAdornmentLayer = null;

		/// <summary>
		/// Get pre-existing layers for the specific text-view
		/// </summary>
		/// <param name="textView">Text-view for which to get the adornment-layer.</param>
		/// <param name="adornmentLayerName">Name of the adornment-layer</param>
		public IAdornmentLayer GetAdornmentLayer(IWpfTextView textView, string adornmentLayerName)
		{
			// The name must be one of the layers exported here or by the editor.
			return textView.GetAdornmentLayer(adornmentLayerName);
		}
	}
}
