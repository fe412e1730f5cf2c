/*
 * Pairs a suggestion's text with its match count and highlighted form, filled in by the
 * constructor and left writable afterwards.
 */
using DebuggerShared.Services;

namespace DebuggerShared.Search {
    public class SearchSuggestion : ObservableObject {
        public string Suggestion { get; set; }
        public int HitCount { get; set; }
        public string HighlightedText { get; set; }

        /// <summary>
        /// Copies each argument as given with no checks, so a null string or negative count is kept
        /// unchanged.
        /// </summary>
        public SearchSuggestion(string suggestion, int hitCount, string highlightedText) {
            Suggestion      = suggestion;
            HitCount        = hitCount;
            HighlightedText = highlightedText;
        }
    }
}
