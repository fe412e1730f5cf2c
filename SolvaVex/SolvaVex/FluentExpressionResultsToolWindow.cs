/*
 * Tool window pane that hosts a FluentExpressionResultsView with the caption LINQ Analysis; the
 * base class creates the view when Content is first read.
 */
using System;
using Microsoft.VisualStudio.Shell.Interop;

namespace SolvaVex
{
    using System.Runtime.InteropServices;
    using SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.FluentExpressionToolWindow;

    [Guid("751B886F-35B4-4F6A-855F-E0FB1D7E1FB2")]
    public class FluentExpressionResultsToolWindow : BaseToolWindow<FluentExpressionResultsView>
    {
        public FluentExpressionResultsToolWindow() : base("LINQ Analysis")
        {
        }
    }
}
