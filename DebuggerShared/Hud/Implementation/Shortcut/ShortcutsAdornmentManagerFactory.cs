/*
 * Registers the floating adornment manager for interactive text views with the "text" content
 * type. It passes a fixed manager key and layer name to the base factory.
 */
#region Imports

using System.ComponentModel.Composition;
using DebuggerShared.Hud.Floating;
using JetBrains.Annotations;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;

#endregion

namespace DebuggerShared.Hud.Implementation.Shortcut
{
    [ContentType("text")]
    [TextViewRole(PredefinedTextViewRoles.Interactive)]
    [Export]
    [Export(typeof(IWpfTextViewCreationListener))]
    internal class ShortcutsAdornmentManagerFactory : FloatingAdornmentManagerFactory
    {
        private const string LayerName = "SetterHud";
        private const string Key = "SetterHudFloatingManager";

        /// <summary>
        /// The field exists only to carry the export attributes that register the adornment layer
        /// under LayerName. Its ordering places the layer above the text and below the caret.
        /// </summary>
        [Export]
        [Name(LayerName)]
        [Order(After = PredefinedAdornmentLayers.Text, Before = PredefinedAdornmentLayers.Caret)]
        [UsedImplicitly]
        internal AdornmentLayerDefinition _adornmentLayer;

        [ImportingConstructor]
        public ShortcutsAdornmentManagerFactory()
          : base(Key, LayerName)
        {
        }
    }
}
