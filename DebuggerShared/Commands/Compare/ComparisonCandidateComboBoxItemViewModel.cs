/*
 * Combo box item for a comparison candidate that allows removal only when it is a saved value, and
 * removes it by name through the snapshot manager given to its constructor.
 */
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using DebuggerShared.Visualizer.WatchTree.UI;

namespace DebuggerShared.Commands.Compare
{
    public class ComparisonCandidateComboBoxItemViewModel : CodeEditorComboBoxItemViewModel
    {
        private readonly SavedSnapshotsManager _savedSnapshotsManager;

        public ComparisonCandidateComboBoxItemViewModel(SavedSnapshotsManager savedSnapshotsManager)
        {
            this._savedSnapshotsManager = savedSnapshotsManager;
        }

        protected override bool CanRemove(object o)
        {
            // Every other candidate type returns false here.
            return this.ComparisonCandidateType == ComparisonCandidateType.SavedValue;
        }

        protected override void RemoveSavedValue(object o)
        {
            // The item's Name is the only value passed to the manager to identify what to remove.
            _savedSnapshotsManager.RemoveValue(Name);
        }
    }
}
