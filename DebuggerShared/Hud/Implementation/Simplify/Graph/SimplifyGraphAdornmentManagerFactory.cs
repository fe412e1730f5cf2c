/*
 * Creates one shared floating adornment manager for interactive text views, under the key
 * SimplifyGraphFloatingManager, and declares the adornment layer it draws on.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Helpers;
using DebuggerShared.Hud.Floating;
using DebuggerShared.Hud.Implementation.Identifier;
using JetBrains.Annotations;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;

namespace DebuggerShared.Hud.Implementation.Simplify.Graph
{
    [Export]
    [Export(typeof(IWpfTextViewCreationListener))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [ContentType("text")]
    [TextViewRole(PredefinedTextViewRoles.Interactive)]
    class SimplifyGraphAdornmentManagerFactory : FloatingAdornmentManagerFactory
    {
        /// <summary>
        /// Used both for the base constructor and as the exported layer's Name, so the two always
        /// agree.
        /// </summary>
        private const string LayerName = "SimplifyGraph";
        private const string Key = "SimplifyGraphFloatingManager";


        [ImportingConstructor]
        public SimplifyGraphAdornmentManagerFactory() : base(Key, LayerName)
        {
        }

        /// <summary>
        /// Exporting this definition creates the SimplifyGraph layer; ordering it after
        /// InterLineSolvaVexHud places the graph above that layer.
        /// </summary>
        [Export]
        [Name(LayerName)]
        [Order(After = "InterLineSolvaVexHud")]
        [UsedImplicitly]
        internal AdornmentLayerDefinition _adornmentLayer;
    }
}
