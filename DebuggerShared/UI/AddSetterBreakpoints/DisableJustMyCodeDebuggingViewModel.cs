/*
 * A dialog view model with no members of its own; all of its behaviour comes from
 * SolvaVexDialogViewModelBase.
 */
using DebuggerShared.Helpers;
using DebuggerShared.Services;

namespace DebuggerShared.UI.AddSetterBreakpoints
{
    public class DisableJustMyCodeDebuggingViewModel : SolvaVexDialogViewModelBase
    {
        public DisableJustMyCodeDebuggingViewModel()
        {
            // NOTE: intentionally left empty
        }

    }
}
