/*
 * Immutable pair of an annotation position and the text shown for it, for binding in an options
 * list. Both values are fixed at construction, so this object never raises change notifications
 * even though it derives from ObservableObject.
 */
using System.ComponentModel;
using DebuggerShared.Services;
using JetBrains.Annotations;
using SolvaVex.Infrastructure.Common;

namespace DebuggerShared.Visualizer.Dialogs.Options
{
    public class AnnotationPositionViewModel : ObservableObject
    {
        private readonly AnnotationPositionType _annotationPosition;
        private readonly string _displayName;

        public AnnotationPositionViewModel(AnnotationPositionType annotationPosition, string displayName)
        {
            _annotationPosition = annotationPosition;
            _displayName = displayName;
        }

        [UsedImplicitly]
        public AnnotationPositionType AnnotationPosition
        {
            get { return _annotationPosition; }
        }

        [UsedImplicitly]
        public string DisplayName
        {
            get { return _displayName; }
        }
    }
}
