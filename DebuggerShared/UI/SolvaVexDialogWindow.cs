/*
 * Dialog window that publishes itself as SolvaVexWindowBase.ActiveSolvaVexWindow while it is
 * active and clears that value when it is deactivated. It logs each show and close, and it hides
 * the current data tip while it runs modally. The show and close members are declared with new, so
 * calls made through a DialogWindow or Window reference bypass the logging and the data-tip
 * handling.
 */
using System;
using Microsoft.VisualStudio.PlatformUI;
using SolvaVex.Infrastructure.Common.UI;
using System.Windows.Media;
using DebuggerShared.Services;
using SolvaVex.Infrastructure.Common.Services;
using DebuggerShared.Visualizer.DataTip_replacement;
using DebuggerShared.Services.ErrorNotification;

namespace DebuggerShared.UI
{
    public class SolvaVexDialogWindow : DialogWindow
    {
        public SolvaVexDialogWindow()
        {
            Activated += ModelessWindowActivated;
            Deactivated += ModelessWindowDeactivated;

            // Display formatting mode and layout rounding align text and layout to device pixels.
            TextOptions.SetTextFormattingMode(this, TextFormattingMode.Display);
            UseLayoutRounding = true;
        }

        public new void Show()
        {
            Logger.SolvaVex.InfoFormat("Showing the {0} window.", GetType().Name);
            base.Show();
            
        }

        public new bool? ShowModal()
        {
            var dataTipProvider = VisualStudioServices.ComponentModel.GetService<DataTipProviderFactory>().GetDataTipProvider();
            bool? result;

            // The data tip is hidden only for the duration of the modal loop, and the finally
            // block restores it even when ShowModalOnly throws.
            var dataTip = dataTipProvider.Window;
            if (dataTip != null)
            {
                try
                {
                    dataTip.Visibility = System.Windows.Visibility.Hidden;
                    result = ShowModalOnly();
                }
                finally
                {
                    // The provider is asked again because its window may have changed or gone away
                    // while the dialog was open.
                    dataTip = dataTipProvider.Window;
                    if (dataTip != null)
                    {
                        dataTip.Visibility = System.Windows.Visibility.Visible;
                    }
                }
            }
            else
            {
                result = ShowModalOnly();
            }

            return result;
        }

        private bool? ShowModalOnly()
        {
            Logger.SolvaVex.InfoFormat("Showing the {0} window as a dialog.", GetType().Name);
            return base.ShowModal();
        }

        /// <summary>
        /// Unlike ShowModal, this leaves any data tip visible.
        /// </summary>
        public bool? ShowDialog()
        {
            return ShowModalOnly();
        }

        public new void Close()
        {
            Logger.SolvaVex.InfoFormat("Closing the {0} window.", GetType().Name);
            base.Close();
        }

        void ModelessWindowDeactivated(object sender, EventArgs e)
        {
            try
            {
                // Errors are logged here instead of being thrown out of the event handler.
                SolvaVexWindowBase.ActiveSolvaVexWindow = null;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogException(ex);
            }
        }

        void ModelessWindowActivated(object sender, EventArgs e)
        {
            SolvaVexWindowBase.ActiveSolvaVexWindow = this;
        }
    }
}
