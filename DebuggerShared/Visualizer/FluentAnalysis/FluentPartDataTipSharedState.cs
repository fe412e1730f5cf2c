/*
 * Holds one shared MEF instance recording which fluent part's data tip last had its source tree,
 * rather than its destination tree, selected. The scrubbing behavior reads it to choose which
 * index to move. Both mutators do nothing while the flag reads false, and they assign inside the
 * disposable returned by ToggleIfDefault.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Extension_Methods.Helpers;
using DebuggerShared.Hud.Implementation.FluentAnalysis;

namespace DebuggerShared.Visualizer.FluentAnalysis
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class FluentPartDataTipSharedState
    {
        private readonly DisposableBooleanFlag _listenToChanges = (DisposableBooleanFlag)true;
        public FluentPart SelectedPart { get; private set; }
        /// <summary>
        /// Null until the first update and again after Clear. Null makes the scrubbing behavior use
        /// the destination index.
        /// </summary>
        public bool? SourceTreeSelected { get; private set; }

        public void UpdateIsSourceTreeSelected(FluentPart fluentPart, bool isSourceTreeSelected)
        {
            if (!(bool)this._listenToChanges)
            {
                return;
            }

            using (this._listenToChanges.ToggleIfDefault())
            {
                this.SelectedPart = fluentPart;
                this.SourceTreeSelected = isSourceTreeSelected;
            }
        }

        public void Clear()
        {
            if (!(bool)this._listenToChanges)
            {
                return;
            }

            using (this._listenToChanges.ToggleIfDefault())
            {
                this.SelectedPart = null;
                this.SourceTreeSelected = null;
            }
        }
    }
}
