/*
 * Pairs one annotation corner style with the text shown for it, so a list of choices can show the
 * name and hand back the value; both are fixed at construction.
 */
using DebuggerShared.Services;

namespace DebuggerShared.Visualizer.Dialogs.Options
{
    public class CornerStyleViewModel : ObservableObject
    {
        private readonly AnnotationCornerStyleType _annotationCornerStyle;
        private readonly string _displayName;

        public CornerStyleViewModel(AnnotationCornerStyleType annotationCornerStyle, string displayName)
        {
            _annotationCornerStyle = annotationCornerStyle;
            _displayName = displayName;
        }

        public AnnotationCornerStyleType AnnotationCornerStyle => _annotationCornerStyle;

        public string DisplayName => _displayName;
    }
}
