/*
 * Carries the outcome of a condition search as a success flag plus an array of rich-text errors.
 */
using DebuggerShared.Visualizer.ContextActions;

namespace SolvaVex.DebuggerShared.Pro.Search {
    public class ConditionSearchResult {
        /// <summary>
        /// Wraps the single error in a one-element array so Errors is always an array.
        /// </summary>
        public ConditionSearchResult(bool success, RichText error) {
            Success = success;
            Errors = new[] { error };
        }

        public ConditionSearchResult(bool success, RichText[] errors) {
            Success = success;
            Errors = errors;
        }

        public bool Success { get; private set; }
        public RichText[] Errors { get; private set; }
    }
}
