using Microsoft.VisualStudio.Debugger.Metadata;
using Ilrun;

namespace Microsoft.VisualStudio.VIL.DebuggerHost
{
    /// <summary>
    /// A ValueTypeSlot which uses the layout information provided by the ObjectLayoutManager of the GlobalContext.
    /// </summary>
    internal class DebuggerValueTypeSlot : ValueTypeSlot
    {
        public DebuggerValueTypeSlot(Type type, IHost host): base(type, host)
        {
        }

        public override IObjectLayout GetObjectLayout()
        {
            if (HasLayoutBeenCreated)
                return base.GetObjectLayout();

            IObjectLayout layout= GlobalContext.ObjectLayoutManager.GetLayout(GetTypeX());
            if (layout != null)
                return layout;
               
            // No layout from the GlobalContext; fall back to the layout computed from the fields.
            return base.GetObjectLayout();
        }

        private GlobalContext GlobalContext
        {
            get
            {
                return Plumbing.GetGlobalContext(this);
            }
        }
    }
}
