using System.Windows;
using System.Windows.Controls;
using DebuggerShared.Services;
using DebuggerShared.UI;

namespace DebuggerShared.Visualizer.Dialogs.Options
{
    public class PresetMetaDataViewModel : ObservableObject
    {
        private readonly PresetType _preset;
        private readonly string _name;

        public PresetMetaDataViewModel(PresetType preset, string name)
        {
            _preset = preset;
            _name = name;
        }

        public PresetType Preset
        {
            get { return _preset; }
        }

        public string Name
        {
            get { return _name; }
        }
    }

    /// <summary>
    /// Interaction logic for LiteOptionsWindow.xaml
    /// </summary>
    public partial class LiteOptionsWindow : SolvaVexDialogWindow
    {
        public LiteOptionsWindow()
        {
            InitializeComponent();
        }

        public static void ShowOptions(OptionsTabEnum initialTab)
        {
            ShowOptions(new LiteOptionsViewModel(ElviRioSettings.Default, initialTab), initialTab);
        }

        /// <summary>
        /// Shows the window over a view model: the lite one, or the full version's OptionsViewModel,
        /// on the tab the view model's InitialTab names.
        /// </summary>
        internal static void ShowOptions(object viewModel, OptionsTabEnum initialTab)
        {
            var optionsWindow = new LiteOptionsWindow();
            optionsWindow.DataContext = viewModel;
            optionsWindow.OptionsTabControl.SelectedIndex = (int)initialTab;
            optionsWindow.ShowModal();
        }
    }
}
