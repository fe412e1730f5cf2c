/*
 * Generic Visual Studio tool window pane that hosts one WPF element of type TContentType. The
 * element is created on the first read of Content and kept for the pane's lifetime. Subclasses
 * supply only a caption and a Guid attribute. The frame notifications are answered with S_OK, and
 * closing the frame raises OnHide.
 */
using System;
using DebuggerShared;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace SolvaVex
{
    using System.Windows;
    using DebuggerShared.Services;
    using DebuggerShared.Services.ErrorNotification;

    public class BaseToolWindow<TContentType> : ToolWindowPane, IVsWindowFrameNotify3, IToolWindowPane<TContentType>
        where TContentType : UIElement, new()
    {
        /// <summary>
        /// Backing field for Content: null until the first get, then the one instance returned by
        /// every later read.
        /// </summary>
        TContentType _content;

        protected BaseToolWindow(string title) : base(null)
        {
            Caption = title;
        }

        protected override void Initialize()
        {
            base.Initialize();
        }

        public override object Content
        {
            get { return _content ?? (_content = new TContentType()); }
            // Replacing the view is refused, so the lazily built instance stays the pane's only
            // content.
            set { throw new NotSupportedException(); }
        }

        public event EventHandler OnHide;

        /// <summary>
        /// Reads through the overridden Content property, which returns the lazily built view.
        /// </summary>
        public TContentType ContentControl => (TContentType) Content;

        public IVsWindowFrame WindowFrame => (IVsWindowFrame) base.Frame;

        int IVsWindowFrameNotify3.OnShow(int fShow)
        {
            return VSConstants.S_OK;
        }

        int IVsWindowFrameNotify3.OnMove(int x, int y, int w, int h)
        {
            return VSConstants.S_OK;
        }

        int IVsWindowFrameNotify3.OnSize(int x, int y, int w, int h)
        {
            return VSConstants.S_OK;
        }

        int IVsWindowFrameNotify3.OnDockableChange(int fDockable, int x, int y, int w, int h)
        {
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Exceptions from OnHide handlers are logged without UI and S_OK is still returned, so a
        /// failing subscriber does not report failure to the shell.
        /// </summary>
        int IVsWindowFrameNotify3.OnClose(ref uint pgrfSaveOptions)
        {
            try
            {
                OnHide?.Invoke(this, EventArgs.Empty);
                return VSConstants.S_OK;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(ex.Message, ex, WarnOrErrorLevel.Error);
                return VSConstants.S_OK;
            }
        }
    }
}
