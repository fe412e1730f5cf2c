/*
 * MEF part exported as a text view creation listener for interactive views of text content, shared
 * as one instance, handing its manager key and adornment layer name to the floating manager base.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Hud.Floating;
using JetBrains.Annotations;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;

namespace DebuggerShared.Hud.Implementation.Identifier.ParameterAnnotation
{
    [ContentType("text")]
    [TextViewRole("INTERACTIVE")]
    [Export]
    [Export(typeof(IWpfTextViewCreationListener))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ToggleParameterAnnotationAdornmentManagerFactory : FloatingAdornmentManagerFactory
    {
        private const string LayerName = "SimplifyResult";
        private const string Key = "SimplifyResultFloatingManager";

        /// <summary>
        /// The field is never assigned; its export attributes alone define the layer, drawn above
        /// text and below the caret.
        /// </summary>
        [Export]
        [Name(LayerName)]
        [Order(After = "Text", Before = "Caret")]
        [UsedImplicitly]
        internal AdornmentLayerDefinition _adornmentLayer;

        [ImportingConstructor]
        public ToggleParameterAnnotationAdornmentManagerFactory() : base(Key, LayerName)
        {
        }
    }
}
