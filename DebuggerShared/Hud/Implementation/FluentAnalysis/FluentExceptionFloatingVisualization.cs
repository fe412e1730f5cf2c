/*
 * Supplies the inter-line visualization that draws the fluent exception adornment. MEF builds it
 * through the protected importing constructor and passes the open text views, the fluent adornment
 * factory and the fluent exception tagger provider straight to InterlineVisualization.
 */
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Primitives;
using DebuggerShared.Hud.Implementation.Identifier;
using DebuggerShared.Hud.InterLine;
using EnvDTE;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;
using DebuggerShared.Hud.Implementation.Precognition.ExceptionPrecognition;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.Suspendables;
using SafeDebuggerShared.Helpers;
using SyntaxNode = Microsoft.CodeAnalysis.SyntaxNode;

namespace DebuggerShared.Hud.Implementation.FluentAnalysis
{
    [Export]
    internal class FluentExceptionFloatingVisualization : InterlineVisualization
    {
        /// <summary>
        /// MEF can call this constructor even though it is protected; the base class decides where
        /// and when the factory's adornment appears.
        /// </summary>
        [ImportingConstructor]
        protected FluentExceptionFloatingVisualization(
            OpenTextViewCollection openTextViewCollection,
            FluentExceptionAdornmentFactory adornmentFactory,
            FluentExceptionTaggerProvider taggerProvider
            ) : base(openTextViewCollection, adornmentFactory, taggerProvider)
        {
        }
    }
}
