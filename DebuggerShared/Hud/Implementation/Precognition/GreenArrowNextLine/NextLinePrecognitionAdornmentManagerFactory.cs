/*
 * Exports a floating adornment manager factory for interactive views of "text" content, also as
 * IWpfTextViewCreationListener, under a fixed key and layer name. It also defines that adornment
 * layer.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Hud.Floating;
using JetBrains.Annotations;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;

namespace DebuggerShared.Hud.Implementation.Precognition.GreenArrowNextLine
{
	[ContentType("text")]
	[TextViewRole(PredefinedTextViewRoles.Interactive)]
	[Export]
	[Export(typeof(IWpfTextViewCreationListener))]
	internal class NextLinePrecognitionAdornmentManagerFactory : FloatingAdornmentManagerFactory
	{
		/// <summary>
		/// The same constant names the layer in the base constructor and in the Name attribute
		/// below, so both stay in step.
		/// </summary>
		private const string LayerName = "NextLinePrecognition";

		private const string Key = "NextLinePrecognitionFloatingManager";

		[ImportingConstructor]
		public NextLinePrecognitionAdornmentManagerFactory()
			: base(Key, LayerName)
		{
		}

		/// <summary>
		/// Ordered after the Text layer and before the Caret layer, so the adornments draw over the
		/// text but under the caret.
		/// </summary>
		[Export]
		[Name(LayerName)]
		[Order(After = "Text", Before = "Caret")]
		[UsedImplicitly]
		internal AdornmentLayerDefinition _adornmentLayer;
	}
}
