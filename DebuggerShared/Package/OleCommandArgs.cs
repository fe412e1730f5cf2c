/*
 * Event data for an editor command: the text view, the command group and ID fixed at construction,
 * and a raw pointer to the command's input.
 */
namespace DebuggerShared.Package
{
    using System;
    using Microsoft.VisualStudio.TextManager.Interop;

    public class OleCommandArgs : EventArgs
    {
        public IVsTextView View { get; set; }
        public Guid CommandGroup { get; private set; }
        public uint CommandId { get; private set; }
        public IntPtr InParameter { get; set; }
    
        public OleCommandArgs(IVsTextView view, Guid commandGroup, uint commandId, IntPtr inParameter)
        {
            View = view;
            CommandGroup = commandGroup;
            CommandId = commandId;
            InParameter = inParameter;
        }
    }
}
