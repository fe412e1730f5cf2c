/*
 * View model for the popup listing several candidate symbols for one stack frame; selecting a
 * symbol navigates Visual Studio to its source.
 */
using System.Collections.Generic;
using System.Windows.Input;
using DebuggerShared.Helpers;
using DebuggerShared.Services;
using Microsoft.CodeAnalysis;

namespace DebuggerShared.Extension_Methods.Helpers
{
    public class StackFramePopupViewModel : ObservableObject
    {
        private ISymbol _selectedSymbol;

        public StackFramePopupViewModel(IList<ISymbol> symbols)
        {
            Symbols = symbols;
            // Goes through the setter, so constructing the view model navigates to the first
            // symbol at once; the list must hold at least one item.
            SelectedSymbol = symbols[0];

            ClickCommand = new RelayCommand(Execute);
        }
        
        private void Execute(object o)
        {
        }
        
        public ISymbol SelectedSymbol
        {
            get { return _selectedSymbol;}
            // Navigation runs on every set, before the value is stored, even when the same symbol
            // is selected again.
            set { 
                    VisualStudioNavigation.GoToSymbolLocation(value);
                    _selectedSymbol = value;
                    RaisePropertyChanged(nameof(SelectedSymbol));
                }
        }

        public IList<ISymbol> Symbols { get; }

        public ICommand ClickCommand { get; set; }
    }
}
