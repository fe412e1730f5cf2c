/*
 * Tool window pane that hosts a ForEachControl under the caption Foresee; the Guid attribute fixes
 * the pane's identity for lookups.
 */
using System;
using System.Windows.Controls;
using Microsoft.VisualStudio.Shell.Interop;

namespace SolvaVex
{
    using System.Runtime.InteropServices;
    using SolvaVex.DebuggerSharedPro.Visualizer.ForEach.Control;

    [Guid("C6C80534-5F54-46F3-BD5B-369B6F80BC8E")]
    public class ForEachToolWindow : BaseToolWindow<ForEachControl>
    {
        public ForEachToolWindow() : base("Foresee")
        {
        }
    }
}
