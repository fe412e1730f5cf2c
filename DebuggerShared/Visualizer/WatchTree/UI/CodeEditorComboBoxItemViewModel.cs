using System.Windows.Input;
using DebuggerShared.Helpers;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;

namespace DebuggerShared.Visualizer.WatchTree.UI
{
    /// <summary>
    /// An entry of an expression combo box (a local, a field, a saved value); saved values can be removed from it.
    /// </summary>
    public class CodeEditorComboBoxItemViewModel : ObservableObject
    {
        public CodeEditorComboBoxItemViewModel()
        {
            RemoveCommand = new RelayCommand(RemoveSavedValue, CanRemove);
        }

        public string Name { get; set; }

        public ComparisonCandidateType ComparisonCandidateType { get; set; }

        public ICommand RemoveCommand { get; }

        protected virtual bool CanRemove(object o) => false;

        protected virtual void RemoveSavedValue(object o)
        {
        }

        public override string ToString() => Name;
    }
}
