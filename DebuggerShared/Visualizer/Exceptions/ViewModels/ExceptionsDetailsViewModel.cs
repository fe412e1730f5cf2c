/*
 * Holds the list of exception entries for the details window, the selected entry and whether any
 * entry exists. The last entry is selected at construction. Delete removes an entry and moves the
 * selection to a neighbor.
 */
using System.Collections.ObjectModel;
using System.Linq;
using DebuggerShared.Extension_Methods.DotNet_Extensions;
using DebuggerShared.Helpers;
using DebuggerShared.Services;
using JetBrains.Annotations;

namespace DebuggerShared.Visualizer.Exceptions.ViewModels
{
    public class ExceptionsDetailsViewModel : ObservableObject
    {
        private RelayCommand _deleteCommand;
        private ExceptionsToolWindowViewModel _selectedItem;
        private bool _hasValues;
        private ObservableCollection<ExceptionsToolWindowViewModel> _exceptionsToolWindowViewModels;
        private string _messageOnEmptyWindow;

        public ExceptionsDetailsViewModel(ObservableCollection<ExceptionsToolWindowViewModel> exceptions)
        {
            ExceptionsToolWindowViewModels = exceptions;
            // Shown by the view when there are no entries.
            MessageOnEmptyWindow = "No exceptions were selected. To view an exception, use the 'View Exception Details' Quick Action when there is an exception in scope.";

            if (ExceptionsToolWindowViewModels.Count>0)
            {
                SelectedItem = ExceptionsToolWindowViewModels.Last();
            }
        }

        public RelayCommand DeleteCommand => _deleteCommand ?? (_deleteCommand = new RelayCommand((Delete)));

        /// <summary>
        /// Example: deleting c from [a, b, c, d] (index 2) selects b at index 1. Deleting the first
        /// entry selects the new first one, or null when the list becomes empty.
        /// </summary>
        private void Delete(object obj)
        {
            var exceptionsToolWindowViewModel = obj as ExceptionsToolWindowViewModel;
            if (exceptionsToolWindowViewModel == null)
                return;

            var exceptionIndex = ExceptionsToolWindowViewModels.IndexOf(exceptionsToolWindowViewModel);
            ExceptionsToolWindowViewModels.Remove(exceptionsToolWindowViewModel);
            // Recomputed here because the collection setter updates HasValues only when the whole
            // collection is replaced.
            HasValues = ExceptionsToolWindowViewModels.Count > 0;

            if (exceptionIndex > 0)
            {
                SelectedItem = ExceptionsToolWindowViewModels[exceptionIndex - 1];
            }
            else
            {
                SelectedItem = HasValues ? ExceptionsToolWindowViewModels[exceptionIndex] : null;
            }
        }

        public ExceptionsToolWindowViewModel SelectedItem
        {
            get { return _selectedItem; }
            set { Set(ref _selectedItem, value); }
        }

        public bool HasValues
        {
            get { return _hasValues; }
            set { Set(ref _hasValues, value); }
        }
        public ObservableCollection<ExceptionsToolWindowViewModel> ExceptionsToolWindowViewModels
        {
            get { return _exceptionsToolWindowViewModels; }
            private set
            {
                // Updates and notifies only on a new reference. HasValues is false for a null or
                // empty collection.
                if (_exceptionsToolWindowViewModels != value)
                {
                    _exceptionsToolWindowViewModels = value;
                    HasValues =  _exceptionsToolWindowViewModels != null && _exceptionsToolWindowViewModels.Count > 0;
                    RaisePropertyChanged(GetString.Of(() => ExceptionsToolWindowViewModels));
                }
            }
        }
        
        [UsedImplicitly]
        public string MessageOnEmptyWindow
        {
            get { return _messageOnEmptyWindow; }
            set { Set(ref _messageOnEmptyWindow, value); }
        }
    }
}
