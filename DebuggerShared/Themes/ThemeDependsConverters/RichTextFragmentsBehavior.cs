/*
 * Behavior that, when attached to a TextBlock whose DataContext is RichText, appends one Run per
 * fragment with that fragment's text and weight and either its own foreground or the theme's
 * active command-bar text brush. It works once at attach time, so later DataContext changes are
 * not reflected, and it does nothing for other element or data types.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interactivity;
using DebuggerShared.Visualizer.ContextActions;
using Microsoft.VisualStudio.Shell;
namespace DebuggerShared.Themes.ThemeDependsConverters {
    public class RichTextFragmentsBehavior:Behavior<DependencyObject> {
        protected override void OnAttached() {
            var textBlock = AssociatedObject as TextBlock;
            if ( textBlock == null ) {
                return;
            }

            var ot = textBlock.DataContext as RichText;
            if ( ot == null ) {
                return;
            }

            foreach ( var fragment in ot.Fragments ) {
                var run = new Run( fragment.Text ) { FontWeight = fragment.FontWeight };
                if ( fragment.UseDefaultColor ) {
                    // A resource reference, unlike a fixed brush, updates the Run when the Visual
                    // Studio theme changes.
                    run.SetResourceReference( Control.ForegroundProperty, VsBrushes.CommandBarTextActiveKey );
                } else {
                    run.Foreground = fragment.ForegroundColor;
                }

                // Runs are appended to existing inlines; nothing is cleared first.
                textBlock.Inlines.Add( run );
            }
        }
    }
}
