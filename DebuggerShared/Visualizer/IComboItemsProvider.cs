/*
 * Supplies combo box items, accepts selection changes and reports the current selection.
 */
namespace DebuggerShared.Visualizer
{
    internal interface IComboItemsProvider
    {
        string[] GetComboItems();

        void OnComboSelectedItemChanged(string option);

        string SelectedItem { get; }
    }
}
