/*
 * Creates the floating adornment manager for the recursion HUD in interactive text views and
 * declares the RecursionHud layer it draws in.
 */
using System.ComponentModel.Composition;
using JetBrains.Annotations;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;
using DebuggerShared.Hud.Floating;
using DebuggerShared.Visualizer.Suspendables;

namespace DebuggerShared.Hud.Implementation.Recursion
{
    [ContentType("text")]
    [TextViewRole(PredefinedTextViewRoles.Interactive)]
    [Export]
    [Export(typeof(IWpfTextViewCreationListener))]
    internal class RecursionAdornmentManagerFactory : FloatingAdornmentManagerFactory
    {
        private const string LayerName = "RecursionHud";
        private const string Key = "RecursionHudFloatingManager";

        /// <summary>
        /// MEF reads the layer definition from this exported field; the layer lies above the text
        /// and below the caret.
        /// </summary>
        [Export]
        [Name(LayerName)]
        [Order(After = "Text", Before = "Caret")]
        [UsedImplicitly]
        internal AdornmentLayerDefinition _adornmentLayer;
        
        [ImportingConstructor]
        public RecursionAdornmentManagerFactory() : base(Key, LayerName)
        {
        }
    }
}
