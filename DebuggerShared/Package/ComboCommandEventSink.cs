/*
 * Backs a dynamic Visual Studio combo box with a list from an IComboItemsProvider. RegisterCommand
 * creates two OLE menu commands in the visualizer command set. One answers the IDE's request for
 * the item list. The other either reports the current selection or accepts a new one. The selected
 * string is cached here: it is seeded from the provider in the constructor and changed only by a
 * successful selection, which is then passed on to the provider.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using DebuggerShared.Misc;
using DebuggerShared.Services.ToolWindows;
using DebuggerShared.Visualizer;
using Microsoft.VisualStudio.Shell;

namespace DebuggerShared.Package
{

    /// <summary>
    /// Manage event-sinks for custom commands
    /// </summary>
    internal class ComboCommandEventSink
    {
        /// <summary>
        /// The currently selected value of the combo.
        /// </summary>
        private string _selectedItem;
        private readonly IComboItemsProvider _itemsProvider;

        public ComboCommandEventSink(IComboItemsProvider itemsProvider)
        {
            if (itemsProvider == null)
                throw new ArgumentNullException(nameof(itemsProvider));

            _itemsProvider = itemsProvider;
            // The non-empty list is asserted only here. The list is read from the provider again
            // on every get-list and selection call, so later changes to it are picked up.
            Guard.Assert(_itemsProvider.GetComboItems().Length > 0, "Combo-list must contain more than 0 items at any time");
            _selectedItem = _itemsProvider.SelectedItem;
        }

        /// <summary>
        /// Register command of combobox list and selected item.
        /// </summary>
        public void RegisterCommand(ICollection<MenuCommand> commands, uint comboboxGetListId, uint comboboxSelectedOptionChangedId)
        {
            // The caller chooses both command IDs. Each ID is paired with the shared command set
            // GUID and bound to a handler of this instance.
            var cbGetListCommandId = new CommandID(GuidList.guidVisualizerCmdSet, (int)comboboxGetListId);
            var cbGetListCommand = new OleMenuCommand(OnRunModeComboGetList, cbGetListCommandId);
            commands.Add(cbGetListCommand);

            var cbChangedCommandId = new CommandID(GuidList.guidVisualizerCmdSet, (int)comboboxSelectedOptionChangedId);
            MenuCommand cbChangedCommand = new OleMenuCommand(OnComboboxSelectedOptionChanged, cbChangedCommandId);
            commands.Add(cbChangedCommand);
        }

        /// <summary>
        /// Handles the event when an item's selected option is changed, 
        /// </summary>
        private void OnComboboxSelectedOptionChanged(object sender, EventArgs e)
        {
            // A null e gets past this check. The as-cast below then yields null, so it ends in the
            // final else, which throws "EventArgs are required".
            if (e == EventArgs.Empty)
                throw new ArgumentException("e must not be empty");

            var oleArgs = e as OleMenuCmdEventArgs;
            if (oleArgs != null)
            {
                var newChoice = oleArgs.InValue as string;
                var vOut = oleArgs.OutValue;

                // The IDE either asks for the value (OutValue set) or supplies one (InValue set).
                // Both at once is rejected here, and neither is rejected by the last else.
                if (vOut != IntPtr.Zero && newChoice != null)
                    throw new ArgumentException("Both in-out parameters are illegal");

                if (vOut != IntPtr.Zero)
                    // When vOut is non-null, the IDE is requesting the current value for the combo
                    Marshal.GetNativeVariantForObject(_selectedItem, vOut);
                else if (newChoice != null)
                {
                    // Matching ignores case under the current culture, and the stored value is the
                    // provider's spelling, not the typed text. With items Auto and Manual, an
                    // input of manual selects Manual. If two items differ only by case, the first
                    // one wins.
                    var items = _itemsProvider.GetComboItems();
                    var found = false;
                    int i = 0;
                    for (; i < items.Length; i++)
                    {
                        if (string.Compare(items[i], newChoice, StringComparison.CurrentCultureIgnoreCase) == 0)
                        {
                            found = true;
                            break;
                        }
                    }

                    // When nothing matches, an ArgumentException is thrown, and both the cached
                    // selection and the provider stay unchanged.
                    if (found)
                    {
                        var updatedItem = items[i];
                        _selectedItem = updatedItem;
                        _itemsProvider.OnComboSelectedItemChanged(updatedItem);
                    }
                    else
                        throw new ArgumentException("Parameter not valid string list");
                }
                else
                    throw new ArgumentException("In-out parameter can't be null");
            }
            else
                throw new ArgumentException("EventArgs are required");
        }

        /// <summary>
        /// Handler for combo-get-list. Fills the supplied array with the contents of the combobox list, and sets the OutValue to point to the BSTR to be used.
        /// </summary>
        private void OnRunModeComboGetList(object sender, EventArgs e)
        {
            // The IDE calls this to fill the drop-down. It must pass no input and a non-zero out
            // pointer, and the whole string array is written there as a native VARIANT.
            if (e == null || e == EventArgs.Empty)
                throw new ArgumentNullException(nameof(e));

            var oleArgs = e as OleMenuCmdEventArgs;
            // Arguments of any other type are ignored here without an exception, whereas the
            // selection handler throws for them.
            if (oleArgs != null)
            {
                var vIn = oleArgs.InValue;
                var vOut = oleArgs.OutValue;

                if (vIn != null)
                    throw new ArgumentException("In parameter is illegal");
                else if (vOut != IntPtr.Zero)
                    Marshal.GetNativeVariantForObject(_itemsProvider.GetComboItems(), vOut);
                else
                    throw new ArgumentException("Out parameter required");
            }
        }
    }
}
