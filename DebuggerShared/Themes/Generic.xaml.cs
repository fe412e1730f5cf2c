/*
 * Code-behind for event handlers wired in the Generic resource dictionary. A right-click released
 * on an expression label opens the label's context menu and handles the mouse event; opening the
 * wand popup menu closes any data tip that is currently open, found through the Visual Studio
 * component model.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DebuggerShared.Commands;
using DebuggerShared.Commands.Menus;
using DebuggerShared.ContextActions;
using DebuggerShared.Helpers;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.DataTip_replacement;
using EnvDTE80;
using Microsoft.VisualStudio.ComponentModelHost;
using Microsoft.VisualStudio.Shell.Interop;
using SolvaVex.VisualStudio2012;
using Process = System.Diagnostics.Process;

namespace DebuggerShared.Themes
{
    public partial class Generic
    {
        public void ExpressionLabel_OnMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            StealAndHandleRightClick(sender, e);
        }

        /// <summary>
        /// When the sender is not a FrameworkElement or has no context menu nothing happens and the
        /// event stays unhandled, so it keeps routing.
        /// </summary>
        private static void StealAndHandleRightClick(object sender, MouseButtonEventArgs e)
        {
            var frameworkElement = sender as FrameworkElement;
            if (frameworkElement != null && frameworkElement.ContextMenu != null)
            {
                frameworkElement.OpenContextMenuAndHandleMouseButtonEventArgs(e);
            }
        }

        private void SimplifyAnnotation_WandPopupMenuOpened(object sender, EventArgs eventArgs)
        {
            // The factory is looked up through the component model each time the menu opens rather
            // than cached.
            VisualStudioServices.ComponentModel.GetService<DataTipProviderFactory>().GetDataTipProvider().CloseDataTipIfOpen();
        }
    }
}
