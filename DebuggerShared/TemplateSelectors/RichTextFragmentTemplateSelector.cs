/*
 * Chooses how a RichTextFragment is templated: fragments with SuppressMnemonicsSupport get
 * NonMnemonicsDataTemplate, all other fragments get MnemonicsDataTemplate, and non-fragment items
 * use the default selection.
 */
using System.Windows;
using System.Windows.Controls;
using DebuggerShared.Visualizer.ContextActions;

namespace DebuggerShared.TemplateSelectors
{
    public class RichTextFragmentTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate( object item, DependencyObject container )
        {
            var richTextFragment = item as RichTextFragment;
            if ( richTextFragment == null )
            {
                return base.SelectTemplate( item, container );
            }
            if ( richTextFragment.SuppressMnemonicsSupport )
            {
                return NonMnemonicsDataTemplate;
            }

            return MnemonicsDataTemplate;
        }

        /// <summary>
        /// Both templates are set from XAML; if one is left unset, fragments of that kind get a
        /// null template.
        /// </summary>
        public DataTemplate MnemonicsDataTemplate
        {
            get;
            set;
        }
        public DataTemplate NonMnemonicsDataTemplate
        {
            get;
            set;
        }
    }
}
