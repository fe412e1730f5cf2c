/*
 * Handles keyboard and mouse behaviour for the quick-actions menu icon. When the submenu is opened
 * while the mouse is not over the icon, the first entry receives focus as soon as it loads.
 * Hovering over the icon tells the data tip provider not to show data tips, and leaving the icon
 * allows them again. Pressing Escape returns focus to the text view of the editor that hosts the
 * menu.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.DataTip_replacement;
using Microsoft.VisualStudio.Text.Editor;
using SolvaVex.Infrastructure.Common.UI.Utils;

namespace DebuggerShared.Visualizer.ContextActions
{
    public partial class ContextActionsControl
    {
        public ContextActionsControl()
        {
            InitializeComponent();
            QuickActionsIconItem.SubmenuOpened += QuickActionsIconItemOnSubmenuOpened;
        }

        private void QuickActionsIconItemOnSubmenuOpened(object sender, RoutedEventArgs routedEventArgs)
        {
            // If the mouse is over the icon, the submenu was opened by mouse, so focus is left
            // alone.
            if (QuickActionsIconItem.Items.IsEmpty || QuickActionsIconItem.IsMouseOver)
                return;

            // The item may not be loaded yet, so focus is set from its Loaded event instead of
            // here.
            var firstItem = QuickActionsIconItem.Items[0] as MenuItem;
            if (firstItem != null)
                firstItem.Loaded += ItemOnLoaded;
        }

        private void ItemOnLoaded(object sender, EventArgs eventArgs)
        {
            var item = sender as MenuItem;
            if (item == null)
                return;

            // Unsubscribes first, so a later reload of the same item does not take focus again.
            item.Loaded -= ItemOnLoaded;
            item.Focus();
        }

        private void QuickActionsIconItem_OnMouseEnter(object sender, MouseEventArgs e)
        {
            var dataTipProviderFactory = VisualStudioServices.ComponentModel.GetService<DataTipProviderFactory>();
            var dataTipProvider = dataTipProviderFactory.GetDataTipProvider();
            // Mouse enter and leave each fetch the provider afresh and set the flag to true and
            // false in turn, so the two must stay paired.
            dataTipProvider.AvoidShowingDataTip = true;
        }

        private void QuickActionsIconItem_OnMouseLeave(object sender, MouseEventArgs e)
        {
            var dataTipProviderFactory = VisualStudioServices.ComponentModel.GetService<DataTipProviderFactory>();
            var dataTipProvider = dataTipProviderFactory.GetDataTipProvider();
            dataTipProvider.AvoidShowingDataTip = false;
        }

        private void QuickActionsIconItem_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Escape)
            {
                return;
            }
            // Walks up the visual tree from the menu item to the editor host. If none is found,
            // focus is left where it is.
            var wpfTextHost = VisualTreeHelpers.TryFindParent<IWpfTextViewHost>(sender as MenuItem);
            wpfTextHost?.TextView.VisualElement.Focus();
        }
    }
}
