using System;
using System.Diagnostics;
using Ilrun;
using Microsoft.VisualStudio.VIL.DebuggerHost;
using MethodBase = Microsoft.VisualStudio.Debugger.Metadata.MethodBase;
using PropertyInfo = Microsoft.VisualStudio.Debugger.Metadata.PropertyInfo;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Microsoft.VisualStudio.VIL.VisualStudioHost
{
    /// <summary>
    /// An async method's continuation standing in the call stack for the method awaiting it: no
    /// debuggee frame holds it, so the engine tells its method instance and its "this".
    /// </summary>
    internal class AsyncReturnStackFrame
    {
        internal AsyncReturnStackFrame(CorType[] genericTypeParameters, MethodBase method, Slot thisSlot)
        {
            GenericTypeParameters = genericTypeParameters;
            Method = method;
            This = thisSlot;
        }

        internal CorType[] GenericTypeParameters { get; }

        internal MethodBase Method { get; }

        /// <summary>
        /// The frame's "this" (null when the engine gives none).
        /// </summary>
        internal Slot This { get; }
    }
}
