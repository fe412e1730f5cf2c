/*
 * Holds the state of a margin: a list of context-action view models that bindings can observe, and
 * an active flag that notifies listeners when it changes.
 */
#region using

using System.Collections.ObjectModel;
using System.Windows;
using DebuggerShared.Helpers.License;
using DebuggerShared.Package;
using DebuggerShared.Services;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.ContextActions;
using Microsoft.VisualStudio.Text.Editor;
using SolvaVex.Infrastructure.Common.Services;
using NotNull = JetBrains.Annotations.NotNullAttribute;

#endregion

namespace Visualizer2010.Margin
{
    public class QuickActionsViewModel : ObservableObject
    {
        /// <summary>
        /// No change notification is raised for this property, so bound views track item changes
        /// through the collection's own events.
        /// </summary>
        public ObservableCollection<ContextActionsViewModel> MarginItems => _marginItems;

        private bool _isActive;

        private ObservableCollection<ContextActionsViewModel> _marginItems = new ObservableCollection<ContextActionsViewModel>();



        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                // Assigning the same value again raises no PropertyChanged, so bindings are not
                // refreshed for nothing.
                if (_isActive == value) return;

                _isActive = value;
                RaisePropertyChanged(nameof(IsActive));
            }
        }


    }
}
