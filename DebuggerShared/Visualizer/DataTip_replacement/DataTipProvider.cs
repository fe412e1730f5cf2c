using System;
using System.ComponentModel.Composition;
using System.Windows;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Helpers;
using DebuggerShared.Services;
using DebuggerShared.UI;
using SafeDebuggerShared.Visualizer.DataTip_replacement;

namespace DebuggerShared.Visualizer.DataTip_replacement
{
    /// <summary>
    /// Shows a data tip's value in a watch tree (DataTipWindow) below the tip's expression in the active editor.
    /// One tip is open at a time: it is replaced only once its window may close on the mouse.
    /// </summary>
    [FeatureExport(typeof(IDataTipProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class DataTipProvider : IDataTipProvider
    {
        public DataTipWindowBase Window { get; private set; }

        public bool AvoidShowingDataTip { get; set; }

        public bool ShowDataTip(DataTipInfo dataTipInfo, int auraSize, Func<bool> allowClosing, EventHandler onClosed)
        {
            if (AvoidShowingDataTip || (Window != null && !Window.IsEligibleToBeClosedOnMouse()))
            {
                return false;
            }

            CloseDataTipIfOpen();

            var view = VisualStudioServices.VsTextManager.GetActiveCodeView();
            var tipPlace = view.GetScreenPointFromLineColumn1Based(dataTipInfo.GetColumnLinePosition());
            var position = WpfUtils.ConvertFromPhysicalToWpfCoordinate(new Point(tipPlace.X, tipPlace.Y + view.GetLineHeight()));

            var window = new DataTipWindow(dataTipInfo, auraSize, allowClosing) { Left = position.X, Top = position.Y };
            window.Closed += (sender, args) =>
            {
                Window = null;
                onClosed?.Invoke(sender, args);
            };
            Window = window;
            window.Show();

            if (window.IsErrorOccured)
            {
                CloseDataTipIfOpen();
                return false;
            }

            return true;
        }

        public void CloseDataTipIfOpen()
        {
            Window?.Close();
        }
    }
}
