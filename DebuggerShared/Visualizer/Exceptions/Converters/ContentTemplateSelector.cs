/*
 * Chooses the WPF template for the exceptions tool window: the error template unless the item is
 * an ExceptionsToolWindowViewModel without an error.
 */
using System.Windows;
using System.Windows.Controls;
using DebuggerShared.Visualizer.Exceptions.ViewModels;

namespace DebuggerShared.Visualizer.Exceptions.Converters
{
    public class ContentTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            ExceptionsToolWindowViewModel model = item as ExceptionsToolWindowViewModel;
            // Null, or an item of any other type, also gets the error template.
            if (model == null || model.HasError)
            {
                return ErrorDataTemplate;
            }
            return ExceptionsDataTemplate;
        }

        public DataTemplate ErrorDataTemplate { get; set; }

        public DataTemplate ExceptionsDataTemplate { get; set; }
    }
}
