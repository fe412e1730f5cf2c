using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Microsoft.VisualStudio.VIL.DebuggerHost
{
    /// <summary>
    /// A debuggee System.Type object whose type is already known: calls and identity use the
    /// debuggee's object, and it decodes to the known type without reading the debuggee.
    /// </summary>
    internal sealed class HybridTypeSlot : TargetObjectSlot2
    {
        private readonly Type m_type;

        internal HybridTypeSlot(ICorValue value, Type type)
            : base(value)
        {
            m_type = type;
        }

        public override Type GetTypeWorker()
        {
            return m_type;
        }
    }
}
