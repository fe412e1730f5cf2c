/*
 * Declares one operation: showing a data tip in a code view at an optional debugger position.
 */
using SolvaVex.Infrastructure.Common.Services;
using DebuggerShared.Services;
using Microsoft.VisualStudio.TextManager.Interop;

namespace SafeDebuggerShared.Visualizer.DataTip_replacement
{
    public interface IDataTipReplacer
    {
        void ShowDataTip(IVsTextView activeCodeView, DebuggerPosition? location);
    }
}
