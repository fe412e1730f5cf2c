#region

using System;
using System.ComponentModel.Design;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using DebuggerShared;
using DebuggerShared.Helpers;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Package;
using DebuggerShared.UI;
using Microsoft.VisualStudio;
using VisualStudioServices = DebuggerShared.Services.VisualStudioServices;
using Microsoft.VisualStudio.ComponentModelHost;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using SolvaVex.Infrastructure.Common.Services;
using SafeDebuggerShared.Helpers.License;

#endregion

namespace Visualizer2010.Microsoft.VisualStudio.Shell
{
    /// <summary>
    /// Implements a Visual Studio Package
    /// </summary>
    /// <remarks>
    /// Visual Studio will instantiate this class the first time it's needed. Because this package
    /// is set up to auto-load, the interface
    /// IVsShellPropertyEvents.OnShellPropertyChange will be called at that point.
    /// </remarks>
    [ProvideBindingPath]
    [PackageRegistration(UseManagedResourcesOnly = true)]
    [InstalledProductRegistration("#110", "#112", "1.0", IconResourceID = 400)]
    // Info for Help|About box
    [ProvideMenuResource("Menus.ctmenu", 1, IconMappingFilename = "IconMappings.csv")]
    [Guid("973119f1-f2be-424e-96a8-52afd4a0effd")]
    [ProvideAutoLoad("{ADFC4E64-0397-11D1-9F4E-00A0C911004F}", PackageAutoLoadFlags.BackgroundLoad)]
    [ProvideAutoLoad("CAE5248C-BD07-423A-8D41-59FA3A3C39BF")]
    // Make sure Our UIContext is active when Our Solution is loaded at the start of VS
    [ProvideUIContextRule("CAE5248C-BD07-423A-8D41-59FA3A3C39BF", "Load SolvaVex Package", "SolutionHasCsharpProjectCapability", new[] { "SolutionHasCsharpProjectCapability" }, new[] { "SolutionHasProjectCapability:Csharp" })]
    public sealed class ObraTixPackage : Package, IVsShellPropertyEvents
    {
        private VisualizerShared _sharedPackage;
        private uint _shellEventsCookie = 0;

        // ReSharper disable once NotAccessedField.Local
        private StringBuilder _sb;
        private bool _menuAndBootstrapInitialized = false;

        #region Package Members

        #region IVsShellPropertyEvents Members

        /// <summary>
        /// Called when [shell property change].
        /// </summary>
        /// <param name="propid">The PROPID of the shell property that changed.</param>
        /// <param name="var">The new value of the property.</param>
        /// <returns></returns>
        public int OnShellPropertyChange(int propid, object var)
        {
               try
            {
            if (propid == (int)__VSSPROPID.VSSPROPID_Zombie  &&
                (bool)var == false && !_menuAndBootstrapInitialized)
            {
                try
                {
                    _sharedPackage = Bootstrap();
                    InitializeMenuCommands();
                }
                catch (Exception ex)
                {
                    VisualizerShared.EarlyExceptionHandling(ex);
                    throw;
                }
                finally
                {
                    var shellService = GetService(typeof(SVsShell)) as IVsShell;
                    if (shellService != null)
                        ErrorHandler.ThrowOnFailure(shellService.UnadviseShellPropertyChanges(_shellEventsCookie));

                    _shellEventsCookie = 0;
                    _menuAndBootstrapInitialized = true;
                }
            }
            return VSConstants.S_OK;
        }
        catch (Exception e)
        {
            // Do not rethrow in this private event
            ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(e.Message, e);
            return 1;
        }

        }
        #endregion IVsShellPropertyEvents Members

        /// <summary>
        /// Initialization of the package; this method is called right after the package is sited, so this is the place
        /// where you can put all the initialization code that rely on services provided by VisualStudio.
        /// </summary>
        protected override void Initialize()
        {

            base.Initialize();
          

            Logger.InitializeLoggerInBackground();

            try
            {
                VisualStudioServices.Initialize((IServiceProvider)this);
                VisualStudioVersionService.Initialize(this);
                var _ = LicenseAndTrialData.Instance; //preheat license
                if (!_menuAndBootstrapInitialized)
                {
                    _sharedPackage = Bootstrap();
                    InitializeMenuCommands();
                    _menuAndBootstrapInitialized = true;
                }

                var localeFolderPath =  System.IO.Path.Combine(VisualStudioServices.VisualStudioCommon7Path, @"Packages\Debugger\", VisualStudioServices.Dte.LocaleID.ToString());
                VisualStudioLocalizedStrings.Initialize(VisualStudioServices.GetVisualStudioVersion().Major, localeFolderPath);

                var vsShell = VisualStudioServices.VsShell;
                if (vsShell != null && !_menuAndBootstrapInitialized)
                    ErrorHandler.ThrowOnFailure(vsShell.AdviseShellPropertyChanges(this, out _shellEventsCookie));
            }
            catch (Exception e)
            {
                VisualizerShared.EarlyExceptionHandling(e);
                throw;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _sharedPackage?.Dispose();
            base.Dispose(disposing);
        }

        #endregion Package Members
        private VisualizerShared Bootstrap()
        {
            try
            {
                SolvaVexMessageBoxWindow.SettingsProvider = new SolvaVexSettingsProvider();

                var visualizerShared = ((IComponentModel)GetService(typeof(SComponentModel))).GetService<VisualizerShared>();
                if (visualizerShared == null)
                    throw new ApplicationException("Failed to resolve VisualizerShared");

                return visualizerShared;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Failed to Bootstrap SolvaVex", e);
            }
            return null;
        }
        private void InitializeMenuCommands()
        {
            if (!(GetService(typeof(IMenuCommandService)) is OleMenuCommandService mcs))
                throw new NullReferenceException($"Unable to get OleMenuCommandService from VS2010"); 

            if (_sharedPackage == null)
                return;

            var menuCommands = _sharedPackage.GetCommands();
            AddMenuCommands(mcs, menuCommands);
        }

        private static void AddMenuCommands(OleMenuCommandService mcs, System.Collections.Generic.IEnumerable<System.ComponentModel.Design.MenuCommand> menuCommands)
        {
            foreach (var mc in menuCommands)
                mcs.AddCommand(mc);
        }

    }
}
