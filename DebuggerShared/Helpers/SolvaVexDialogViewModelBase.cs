/*
 * Base for dialog view models: derived classes call OnClosed to raise Closed with the dialog
 * result, which may be null.
 */
namespace DebuggerShared.Helpers
{
    using System;
    using DebuggerShared.Services;

    public abstract class SolvaVexDialogViewModelBase : ObservableObject
    {
        public event Action<bool?> Closed;

        protected virtual void OnClosed(bool? result)
        {
            Closed?.Invoke(result);
        }
    }
}
