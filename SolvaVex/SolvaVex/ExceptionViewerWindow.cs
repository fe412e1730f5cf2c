/*
 * Tool window pane that shows an ExceptionsControl under the caption Exceptions; the Guid
 * attribute gives the pane a fixed identity.
 */
using System;
using Microsoft.VisualStudio.Shell.Interop;

namespace SolvaVex
{
    using System.Runtime.InteropServices;
    using SolvaVex.DebuggerSharedPro.Visualizer.Exceptions;

    [Guid("B67AB8FF-B494-4592-BF21-EA42BC3E5F43")]
    public class ExceptionViewerWindow : BaseToolWindow<ExceptionsControl>
    {
        public ExceptionViewerWindow() : base("Exceptions")
        {
        }
    }
}
