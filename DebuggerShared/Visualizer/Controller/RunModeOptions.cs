/*
 * Supplies the two run modes for a combo box and remembers the one picked, starting with full
 * mode.
 */
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Visualizer.Controller
{
    class RunModeOptions : IComboItemsProvider
    {
        private string _selectedRunMode;

        private const string FULL_MODE = "SolvaVex-full (Edit and continue disabled)";
        private const string STANDARD_MODE = "SolvaVex-standard";

        private readonly string[] _runModeOptions = new[]
		                                       	{
		                                       		FULL_MODE,
                                                    STANDARD_MODE
		                                       	};

        public RunModeOptions()
        {
            SelectedItem = FULL_MODE;
        }

        public string[] GetComboItems()
        {
            return _runModeOptions;
        }

        public void OnComboSelectedItemChanged(string option)
        {
            // Stores any string given, without checking it against the list.
            SelectedItem = option;
        }

        public string SelectedItem
        {
            get { return _selectedRunMode; }
            private set
            {
                _selectedRunMode = value;
            }
        }

        public bool IsFullMode
        {
            // Compares the stored text with FULL_MODE, so the standard mode or any unlisted string
            // counts as not full.
            get { return _selectedRunMode == FULL_MODE; }
        }
    }
}
