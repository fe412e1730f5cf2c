/*
 * Joins the recursion annotation's adornment factory and adornment manager factory into the
 * floating visualization that RecursionAnnotationHudController drives.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Hud.Floating;

namespace DebuggerShared.Hud.Implementation.Recursion
{
    [Export]
    internal class RecursionAnnotationVisualization : FloatingVisualization
    {
        [ImportingConstructor]
        public RecursionAnnotationVisualization(RecursionAnnotationAdornmentFactory adornmentFactory, OpenTextViewCollection openTextViewCollection, RecursionAdornmentManagerFactory adornmentManagerFactory)
          : base(openTextViewCollection, adornmentFactory, adornmentManagerFactory)
        {
        }
    }
}
