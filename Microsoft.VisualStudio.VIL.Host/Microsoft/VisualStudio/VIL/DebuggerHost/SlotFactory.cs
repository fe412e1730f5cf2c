using Ilrun;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Microsoft.VisualStudio.VIL.DebuggerHost
{
    /// <summary>
    /// The slot factory of a DebuggerHost (one per process, like its app domain): value types it makes
    /// take their layout from the debuggee (DebuggerValueTypeSlot).
    /// </summary>
    internal class SlotFactory : DefaultSlotFactory
    {
        public override Slot CreateValueType(Type type)
        {
            return new DebuggerValueTypeSlot(type, Host);
        }
    }
}
