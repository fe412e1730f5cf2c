/*
 * Supplies WPF resource keys for the theme colors of a comparison window. Each key is built the
 * first time it is read and reused after that. Every key combines the shared Category Guid, an
 * entry name and a ThemeResourceKeyType. Each of the three entry names gets one key that reads the
 * entry's background as a Color and one that reads it as a Brush.
 */
using System;
using Microsoft.VisualStudio.Shell;

namespace DebuggerShared.Themes
{
    public class ThemeResourcesCompareWindow
    {
        /// <summary>
        /// Category Guid shared by every key in this class. Keys are identified by this category
        /// together with the entry name, so changing it moves all six keys away from their theme
        /// entries.
        /// </summary>
        public static readonly Guid Category = new Guid("9a730d29-bebc-4cb0-89b4-480cfd396d36");

        /// <summary>
        /// Each backing field starts null and is filled by its matching property on the first read.
        /// </summary>
        private static ThemeResourceKey _ComparisonCandidateSavedValueBrushColorKey;
        private static ThemeResourceKey _ComparisonCandidateSavedValueBrushBrushKey;
        private static ThemeResourceKey _ComparisonCandidateSnapShotBrushColorKey;
        private static ThemeResourceKey _ComparisonCandidateSnapShotBrushBrushKey;
        private static ThemeResourceKey _ComparisonComboBoxBorderBrushColorKey;
        private static ThemeResourceKey _ComparisonComboBoxBorderBrushBrushKey;

        /// <summary>
        /// If the field is null, the assignment inside the parentheses creates the key, stores it
        /// and returns it. Later reads return the stored instance.
        /// </summary>
        public static ThemeResourceKey ComparisonCandidateSavedValueBrushColorKey => _ComparisonCandidateSavedValueBrushColorKey ?? (_ComparisonCandidateSavedValueBrushColorKey = new ThemeResourceKey(Category, "ComparisonCandidateSavedValueBrush", ThemeResourceKeyType.BackgroundColor));
        public static ThemeResourceKey ComparisonCandidateSavedValueBrushBrushKey => _ComparisonCandidateSavedValueBrushBrushKey ?? (_ComparisonCandidateSavedValueBrushBrushKey = new ThemeResourceKey(Category, "ComparisonCandidateSavedValueBrush", ThemeResourceKeyType.BackgroundBrush));
        public static ThemeResourceKey ComparisonCandidateSnapShotBrushColorKey => _ComparisonCandidateSnapShotBrushColorKey ?? (_ComparisonCandidateSnapShotBrushColorKey = new ThemeResourceKey(Category, "ComparisonCandidateSnapShotBrush", ThemeResourceKeyType.BackgroundColor));
        public static ThemeResourceKey ComparisonCandidateSnapShotBrushBrushKey => _ComparisonCandidateSnapShotBrushBrushKey ?? (_ComparisonCandidateSnapShotBrushBrushKey = new ThemeResourceKey(Category, "ComparisonCandidateSnapShotBrush", ThemeResourceKeyType.BackgroundBrush));
        /// <summary>
        /// This border entry is still read through BackgroundColor and BackgroundBrush, so its
        /// value comes from the entry's background slot like the others.
        /// </summary>
        public static ThemeResourceKey ComparisonComboBoxBorderBrushColorKey => _ComparisonComboBoxBorderBrushColorKey ?? (_ComparisonComboBoxBorderBrushColorKey = new ThemeResourceKey(Category, "ComparisonComboBoxBorderBrush", ThemeResourceKeyType.BackgroundColor));
        public static ThemeResourceKey ComparisonComboBoxBorderBrushBrushKey => _ComparisonComboBoxBorderBrushBrushKey ?? (_ComparisonComboBoxBorderBrushBrushKey = new ThemeResourceKey(Category, "ComparisonComboBoxBorderBrush", ThemeResourceKeyType.BackgroundBrush));
    }
}
