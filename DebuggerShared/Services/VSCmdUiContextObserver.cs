using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using VisualStudioServices = DebuggerShared.Services.VisualStudioServices;
using Microsoft.VisualStudio.Shell.Interop;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Services
{
    /// <summary>
    /// A utility class with which you can observe changes in a <see cref="IVsMonitorSelection"/> UIContext (also called CmdUIContext).
    /// This is the mechanism that updates your visibility definition (see VSNCT.H) and it's sometimes very beneficial to watch it to know exactly when things are about to
    /// change - for example on your ToolWindowPane.IsVisibleChanging event.
    /// </summary>
    public class VSCmdUiContextObserver : IDisposable
    {
        public VSCmdUiContextObserver(params Guid[] uiContextGuids)
        {
            _vsSelectionEvents = new VSSelectionEventListener(this, uiContextGuids);
        }

        private VSSelectionEventListener _vsSelectionEvents;

        public void Dispose()
        {
            _vsSelectionEvents?.Dispose();
            _vsSelectionEvents = null;
        }

        /// <summary>
        /// Your match event, typically use to notify your <see cref="ToolWindowPane"/> of changes in its environment.
        /// </summary>
        public event EventHandler OnMatch;

        private void FireOnMatch()
        {
            OnMatch?.Invoke(this, System.EventArgs.Empty);
        }

        private class VSSelectionEventListener : IVsSelectionEvents, IDisposable
        {
            private readonly VSCmdUiContextObserver _contextObserver;

            public VSSelectionEventListener(VSCmdUiContextObserver contextObserver, params Guid[] uiContextGuids)
            {
                this._contextObserver = contextObserver;
                _monitorSelection = VisualStudioServices.MonitorSelection;
                _resetToolWindowUiContextCookies = new HashSet<uint>(uiContextGuids.Select(ConvertToUIContextCookie));
                _selectionEventsCookie = SubscribeToSelectionEvents();
            }


            /// <summary>
            /// the ContextUi cookies we're interested in - get for them change events
            /// </summary>
            private HashSet<uint> _resetToolWindowUiContextCookies;

            /// <summary>
            /// holds a cookie for the event subsription, just in case we wish to unsubscribe from it later.
            /// </summary>
            private readonly uint _selectionEventsCookie;

            /// <summary>
            /// In charge of 'Selection' in VS. 
            /// </summary>
            private readonly IVsMonitorSelection _monitorSelection;
       

            #region Implementation

            private uint ConvertToUIContextCookie(Guid guid)
            {
                uint cookie;

                var res = _monitorSelection.GetCmdUIContextCookie(ref guid, out cookie);
                if (res != VSConstants.S_OK)
                {
                    Marshal.ThrowExceptionForHR(res);
                }

                return cookie;
            }

            private uint SubscribeToSelectionEvents()
            {
                uint cookie;
                var res = _monitorSelection.AdviseSelectionEvents(this, out cookie);
                if (res != VSConstants.S_OK)
                {
                    Marshal.ThrowExceptionForHR(res);
                }

                return cookie;
            }

            public void Dispose()
            {
                _monitorSelection.UnadviseSelectionEvents(_selectionEventsCookie);
            }


            /// <summary>
            /// Notifies clients when the selection changes.
            /// </summary>
            /// <param name="pHierOld">Pointer to the IVSHierarchy interface that contains the top-level selected object participating in the selection context</param>
            /// <param name="itemidOld">Item identifier for the hierarchy object being selected</param>
            /// <param name="pMISOld">Pointer to the IVSMultiItemSelect interface for the selected tool</param>
            /// <param name="pSCOld">Pointer to the ISelectionContainer of selected items</param>
            /// <param name="pHierNew">Pointer to the IVSHierarchy interface for the current hierarchy</param>
            /// <param name="itemidNew">Item identifier for the new node</param>
            /// <param name="pMISNew"></param>
            /// <param name="pSCNew"></param>
            /// <returns></returns>
            int IVsSelectionEvents.OnSelectionChanged(IVsHierarchy pHierOld, uint itemidOld, IVsMultiItemSelect pMISOld, ISelectionContainer pSCOld, IVsHierarchy pHierNew, uint itemidNew, IVsMultiItemSelect pMISNew, ISelectionContainer pSCNew)
            {
                return VSConstants.S_OK;
            }

            /// <summary>
            /// Not used - we don't care about element value changing.
            /// </summary>
            /// <param name="elementid"></param>
            /// <param name="varValueOld"></param>
            /// <param name="varValueNew"></param>
            /// <returns></returns>
            int IVsSelectionEvents.OnElementValueChanged(uint elementid, object varValueOld, object varValueNew)
            {
                return VSConstants.S_OK;
            }

            /// <summary>
            /// Refers that we only care about our predefined list of CmdUIContext changes.
            /// </summary>
            /// <param name="dwCmdUICookie">Command UI context cookie of the changing UI context</param>
            /// <param name="fActive">Flag that specifies whether the UI context is active (true) or not (false)</param>
            /// <returns></returns>
            int IVsSelectionEvents.OnCmdUIContextChanged(uint dwCmdUICookie, int fActive)
            {
                // we only test for changes inside our cookies - not other cookies changed.
                if (!_resetToolWindowUiContextCookies.Contains(dwCmdUICookie))
                {
                    return VSConstants.S_OK;
                }

                _contextObserver.FireOnMatch();

                return VSConstants.S_OK;
            }
            #endregion

        }

    }
}
