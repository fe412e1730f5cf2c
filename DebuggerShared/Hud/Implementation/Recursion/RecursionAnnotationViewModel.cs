/*
 * Holds the current recursion depth for the recursion annotation. The depth is updated from
 * RecursionDepthAnalyzer's RecursionDepthChanged event and exposed to bindings with change
 * notifications; the export is shared, so there is one instance per container.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;


namespace DebuggerShared.Hud.Implementation.Recursion
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class RecursionAnnotationViewModel : ObservableObject
    {
        private int _recursionDepth;


        [ImportingConstructor]
        public RecursionAnnotationViewModel(RecursionDepthAnalyzer recursionDepthAnalyzer)
        {
            try
            {
                recursionDepthAnalyzer.RecursionDepthChanged += OnRecursionDepthChanged;
            }
            catch (System.Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }
        /// <summary>
        /// True only from depth 2 up, so a depth of 0 or 1 shows no recursion.
        /// </summary>
        public bool IsInRecursion => RecursionDepth > 1;

        public int RecursionDepth
        {
            get { return _recursionDepth; }
            set
            {
                // A set to the same value is ignored; otherwise both RecursionDepth and the
                // derived IsInRecursion are announced, since IsInRecursion has no setter of its
                // own.
                if (value == _recursionDepth)
                    return;
                _recursionDepth = value;
                RaisePropertyChanged("RecursionDepth");
                RaisePropertyChanged("IsInRecursion");
            }
        }

        private void OnRecursionDepthChanged(object sender, RecursionDepthChangedEventArgs e)
        {
            this.RecursionDepth = e.Depth;
        }
    }
}
