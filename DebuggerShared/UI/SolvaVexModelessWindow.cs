/*
 * Modeless window owned by the Visual Studio main window that runs a KeystrokeThief built on the
 * shell's IOleComponentManager. Stealing starts on every activation and stops only when the window
 * closes. Subclasses get an AfterShow hook that runs after content rendering.
 */
using System.Windows.Interop;
using DebuggerShared.Services;
using Microsoft.VisualStudio.OLE.Interop;
using SolvaVex.Infrastructure.Common.Interop;
using SolvaVex.Infrastructure.Common.UI;
using System;

namespace DebuggerShared.UI
{
    public class SolvaVexModelessWindow : SolvaVexWindowBase
    {
        private readonly KeystrokeThief _keystrokeThief;

        public SolvaVexModelessWindow()
        {
            var manager = VisualStudioServices.GetService<SOleComponentManager, IOleComponentManager>();
            _keystrokeThief = new KeystrokeThief(manager);

            // Setting the Win32 owner keeps this window above the IDE's main window and ties its
            // lifetime to that window.
            new WindowInteropHelper(this).Owner = VisualStudioServices.Dte.MainWindow.HWnd;
        }

        protected override void OnActivated(EventArgs e)
        {
            _keystrokeThief.StartStealing();
            base.OnActivated(e);
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            AfterShow();
        }

        // Called once the shown window has rendered its content.
        protected virtual void AfterShow()
        {
        }

        protected override void OnClosed(EventArgs e)
        {
            _keystrokeThief.StopStealing();
            base.OnClosed(e);
        }
    }
}
