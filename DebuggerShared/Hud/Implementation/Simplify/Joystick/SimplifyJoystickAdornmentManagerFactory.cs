/*
 * Registers a text view creation listener for interactive views of the "text" content type. It
 * gives the base class the key and the layer name under which the Simplify joystick floating
 * adornments are managed.
 */
namespace DebuggerShared.Hud.Implementation.Simplify.Joystick
{
    #region Using Directives

    using System.ComponentModel.Composition;
    using DebuggerShared.Hud.Floating;
    using JetBrains.Annotations;
    using Microsoft.VisualStudio.Text.Editor;
    using Microsoft.VisualStudio.Utilities;

    #endregion

    [Export(typeof(IWpfTextViewCreationListener))]
    [Export]
    [ContentType("text")]
    [TextViewRole(PredefinedTextViewRoles.Interactive)]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class SimplifyJoystickAdornmentManagerFactory : FloatingAdornmentManagerFactory
    {
        private const string LayerName = "SimplifyJoystick";
        private const string Key = "SimplifyJoystickFloatingManager";

        [ImportingConstructor]
        public SimplifyJoystickAdornmentManagerFactory() : base(Key, LayerName)
        {
        }

        /// <summary>
        /// Declares the adornment layer under the same LayerName the base class receives, ordered
        /// above the text and below the caret.
        /// </summary>
        [Export]
        [Name(LayerName)]
        [Order(After = "Text", Before = "Caret")]
        [UsedImplicitly]
        internal AdornmentLayerDefinition _adornmentLayer;

    }
}
