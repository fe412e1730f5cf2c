/*
 * Carries selected text, dropdown text and a SearchMode in settable properties.
 */
namespace DebuggerShared.Search
{
    public class SearchModeSelectionViewModel
    {
        public string SelectedText { get; set; }
        public string DropdownText { get; set; }
        public SearchMode SearchMode { get; set; }
    }
}
