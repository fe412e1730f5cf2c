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
    /// An async method's continuation standing in the call stack for the method awaiting it.
    /// </summary>
    internal class AsyncReturnStackFrame
    {
        internal AsyncReturnStackFrame(CorType[] genericTypeParameters)
        {
            GenericTypeParameters = genericTypeParameters;
        }

        internal CorType[] GenericTypeParameters { get; }
    }
}
