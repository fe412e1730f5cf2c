/*
 * Holds the count of pending trace messages and raises PendingMessageCountChanged on every
 * assignment, even when the value is unchanged. It is exported as a shared part under both its own
 * type and IVisibleTraceMessageCounter, so both imports get the same instance.
 */
using System.ComponentModel.Composition;

namespace DebuggerShared.UI
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export, Export(typeof(IVisibleTraceMessageCounter))]
    public class StatusBarIndicatorModel : IVisibleTraceMessageCounter
    {
        private int _pendingMessageCount;

        [ImportingConstructor]
        public StatusBarIndicatorModel()
        {}

        public event System.EventHandler<System.EventArgs> PendingMessageCountChanged = (a, b) => {};

        public int PendingMessageCount
        {
            get => _pendingMessageCount;
            set
            {
                _pendingMessageCount = value;
                PendingMessageCountChanged(this, System.EventArgs.Empty);
            }
        }
    }
}
