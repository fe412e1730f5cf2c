/*
 * Implements Show All Instances for a type. It checks that the helper shim can load in the current
 * debugging session, loads it, then opens a modal window. That window's view model receives this
 * service, an expression evaluator and the type finder. LaunchDebugger hands the current process
 * id and a type name to DebuggerHostLauncher, and GetBinaryFilePath names a per-process file in
 * the temp folder. CanShowAllInstances limits the command to break mode and an instantiable
 * reference type.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Windows;
using DebuggerShared.Helpers.Exceptions;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.UI;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using DebuggerShared.Visualizer.WatchTree.UI;
using DebuggerShared.Visualizer.WatchTree.UI.ViewModels;
using Microsoft.CodeAnalysis;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Visualizer.DumpHeapVisualizer
{
    /// <summary>
    /// Shared creation gives one instance per MEF container. InheritedExport also exports
    /// subclasses under this type.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [InheritedExport]
    public class ShowAllInstancesService
    {
        private readonly EnvDTE90a.Debugger4 _debugger;
        private readonly TypeFinder _typeFinder;

        [ImportingConstructor]
        public ShowAllInstancesService(TypeFinder typeFinder)
        {
            // A failure here is logged and not rethrown, so composition still produces the part.
            try
            {
                _typeFinder = typeFinder;
                _debugger = VisualStudioServices.DteDebugger;
            }
            catch (Exception ex)
            {

                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        public string GetBinaryFilePath()
        {
            var id = _debugger.CurrentProcess.ProcessID;
            // Example: process id 4321 gives a file in the temp folder whose name ends in
            // _4321.bin, so each debugged process gets its own file.
            return Path.Combine(Consts.TempFolder, string.Format("SolvaVexObjectDump_{0}.bin", id));
        }

        /// <summary>
        /// Order matters: the shim must pass CanLoadShim and then load before the dialog opens.
        /// Each failure shows a message and returns without opening it. Exceptions other than the
        /// two caught types propagate to the caller.
        /// </summary>
        public void Show(string typeName, string propertyToEmphasize = null)
        {
            DebuggerShimLoader.CantLoadShimReason failureReason;
            if (!DebuggerShimLoader.CanLoadShim(out failureReason))
            {
                ShowFailureMessageBox(failureReason);
                return;
            }

            try
            {
                DebuggerShimLoader.LoadShim(Consts.GetAssemblyPathByType(GetType()));
            }
            catch (SolvaVexException)
            {
                SolvaVexMessageBoxWindow.Show("Show all Instances", "Unable to visualize type instances. Make sure the debugged process has sufficient privileges.", MessageBoxButton.OK);
                return;
            }
            catch (FuncEvalTimedOutException)
            {
                SolvaVexMessageBoxWindow.Show("Show all Instances", "Unable to visualize type instances failed because a previous function evaluation timed out.\nPerform a Step Over and try again.", MessageBoxButton.OK);
                return;
            }

            ShowDialog(typeName, propertyToEmphasize);
        }

        private static void ShowFailureMessageBox(DebuggerShimLoader.CantLoadShimReason reason)
        {
            // Reasons without a case here return without showing anything.
            switch (reason)
            {
                case DebuggerShimLoader.CantLoadShimReason.DumpDebugging:
                    SolvaVexMessageBoxWindow.Show("Not Supported", "'Show all Instances' is not available in crash dump debugging.", MessageBoxButton.OK);
                    break;
                case DebuggerShimLoader.CantLoadShimReason.WinPhoneAppNotSupported:
                    SolvaVexMessageBoxWindow.Show("Not Supported", "'Show all Instances' is not available in Windows Phone apps.", MessageBoxButton.OK);
                    break;
                case DebuggerShimLoader.CantLoadShimReason.MetroAppNotSupported:
                    SolvaVexMessageBoxWindow.Show("Not Supported", "'Show all Instances' is not available in Windows Store apps.", MessageBoxButton.OK);
                    break;
                case DebuggerShimLoader.CantLoadShimReason.SilverlightNotSupport:
                    SolvaVexMessageBoxWindow.Show("Not Supported", "'Show all Instances' is not available in Silverlight projects.", MessageBoxButton.OK);
                    break;
                case DebuggerShimLoader.CantLoadShimReason.NotInDebugMode:
                    SolvaVexMessageBoxWindow.Show("Show all Instances", "Show all Instances can only be used in a break mode, you must first break execution in the debugger by hitting a breakpoint, or pausing execution.", MessageBoxButton.OK);
                    break;
            }
        }
        
        private void ShowDialog(string typeName, string propertyToEmphasize)
        {
            var queryWindow = new QuickWatchWindow(new ShowAllInstancesViewModel(this, typeName, propertyToEmphasize,
                                                    new VsSDKExpressionEvaluator(), _typeFinder));
            // The window is modal, so Show returns only after it closes.
            queryWindow.ShowModal();
        }

        public void LaunchDebugger(string winDbgTypeName)
        {
            // Uses the debugger's current process, blocks until the helper exits and lets its
            // exceptions reach the caller.
            DebuggerHostLauncher.Launch(_debugger.CurrentProcess.ProcessID, winDbgTypeName);
        }

        public bool CanShowAllInstances(ITypeSymbol type)
        {
            // Both conditions are required, so outside break mode the result is false for any
            // type.
            return _debugger.CurrentMode == EnvDTE.dbgDebugMode.dbgBreakMode && type.IsInstantiableReferenceType();
        }
    }
}
