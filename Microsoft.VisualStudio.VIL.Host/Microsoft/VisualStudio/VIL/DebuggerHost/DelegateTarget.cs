using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.VisualStudio.Debugger.Metadata;
namespace Microsoft.VisualStudio.VIL.DebuggerHost
{
    /// <summary>
    /// Information corresponding to one target of a delegate
    /// </summary>
    class DelegateTarget
    {
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        /// <summary>
        /// Whether the delegate was for a managed method or an unmanaged method
        /// </summary>
        internal bool IsManaged { get; private set; }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        /// <summary>
        /// The method info for the method target of the delegate. For unmanaged functions, this is null.
        /// </summary>
        internal MethodBase Method { get; private set; }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        /// <summary>
        /// The "this" argument of the method target for the delegate. For unmanaged functions, this is null.
        /// </summary>
        internal CorValue TargetObject { get; private set; }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        /// <summary>
        /// The entry point of the target for the delegate. For managed functions, this is the native code pointer
        /// of the JITted (or EnC rejitted) code for the managed method (do not retrieve this value directly from a slot
        /// containing a delegate instance as it could be old EnC code).
        /// </summary>
        internal IntPtr UnmanagedFunctionPtr { get; private set; }
    }
}
