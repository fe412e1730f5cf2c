/*
 * Base for classes that turn user actions into Visual Studio menu commands. Each factory method
 * returns an OleMenuCommand whose invoke callback runs the action inside a catch that logs any
 * exception. Its status callback is wrapped in SafeEventHandler, so errors while querying status
 * are logged without showing the error UI. The status callback first hides the item when
 * VisibleOnlyOnCSharpProject is set and no C# project is found. It then hides the item in the lite
 * version unless VisibleOnLiteVersion returns true, and only otherwise runs the item's own enable
 * logic. VisibleOnlyOnCSharpProject is read on every status query, not when the command is built.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using DebuggerShared.Package.Menus;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using EnvDTE;
using EnvDTE90;
using JetBrains.Annotations;
using Microsoft.VisualStudio.Shell;
using Solution = EnvDTE.Solution;
using Window = EnvDTE.Window;

namespace DebuggerShared.Package.Menus
{
    [UsedImplicitly]
    public abstract class MenuCommandBuilderBase : IMenuCommandItemsBuilder
    {
        private readonly IAboutWindowPresenter _aboutWindowPresenter;

        public abstract IEnumerable<MenuCommand> GetMenuItems();

        protected MenuCommandBuilderBase(IAboutWindowPresenter aboutWindowPresenter)
        {
            _aboutWindowPresenter = aboutWindowPresenter;
        }

        protected bool VisibleOnlyOnCSharpProject { get; set; }

        /// <summary>
        /// The optional beforeQueryStatus runs only when neither the C# filter nor the lite-version
        /// filter hid the item. Passing null leaves the enabled and checked state untouched.
        /// </summary>
        protected MenuCommand GetMenuItem(CommandID commandId, Action userInvokedAction, EventHandler beforeQueryStatus = null)
        {
            var statusQueryAndSafetyHandler = new SafeEventHandler(
                (sender, args) =>
                    {
                        if (VisibleOnlyOnCSharpProject && !SolutionContainCSharpProject())
                        {
                            var menuCommand = sender as OleMenuCommand;
                            if (menuCommand != null)
                            {
                                menuCommand.Visible = false;
                            }
                        }
                        else if (FeatureToggle.IsRunningLiteVersion)
                        {
                            if (VisibleOnLiteVersion())
                            {
                                beforeQueryStatus?.Invoke(sender, args);
                            }
                            else
                            {
                                var menuCommand = sender as OleMenuCommand;
                                if (menuCommand != null)
                                {
                                    menuCommand.Visible = false;
                                }
                            }
                        }
                        else
                        {
                            beforeQueryStatus?.Invoke(sender, args);
                        }
                    });

            return new OleMenuCommand((a, b) => SafeUserInvokedAction(userInvokedAction), null, statusQueryAndSafetyHandler.Handle, commandId);
        }
        /// <summary>
        /// By default items are hidden in the lite version; a subclass returns true to keep its
        /// item visible and let its own status handler run.
        /// </summary>
        protected virtual bool VisibleOnLiteVersion()
        {
            return false;
        }

        /// <summary>
        /// A solution with no Projects collection or a zero count returns false. When PreVS14 is
        /// set, any non-empty solution is accepted without scanning its projects.
        /// </summary>
        protected bool SolutionContainCSharpProject()
        {
            Solution solution = VisualStudioServices.DteDebugger.DTE.Solution;
            if (solution?.Projects == null)
            {
                return false;
            }
            if (solution.Count == 0)
            {
                return false;
            }
            if (VisualStudioServices.PreVS14)
            {
                return true;
            }
            foreach (Project project in solution.Projects)
            {
                if (IsCSharpProject(project))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks the project's code model language first, then recurses into each item's
        /// SubProject, so projects nested in solution folders are found. A null SubProject ends
        /// that branch with false. Example: a solution folder holding one C# project reports no C#
        /// code model itself, but its item's SubProject does, so the recursion returns true.
        /// </summary>
        private static bool IsCSharpProject(Project project)
        {
            if (project == null)
            {
                return false;
            }
            try
            {
                if (project.CodeModel?.Language == CodeModelLanguageConstants.vsCMLanguageCSharp)
                {
                    return true;
                }
            }
            catch (Exception)
            {
                // Unloaded and other unmodeled projects throw instead of returning no code model.
                return false;
            }
            if (project.ProjectItems == null)
            {
                return false;
            }
            foreach (ProjectItem item in project.ProjectItems)
            {
                if (IsCSharpProject(item.SubProject))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Uses the same filtering as GetMenuItem, but the item's own step is
        /// OnEnabledOnlyInDebugModeQueryStatus, so the item is enabled only in debug mode. Unlike
        /// GetTrialProtectedMenuItem, the action runs without a license check.
        /// </summary>
        protected MenuCommand GetEnabledOnlyInDebugMenuItem(CommandID commandId, Action userInvokedAction)
        {
            var statusQueryAndSafetyHandler = new SafeEventHandler(
                (sender, args) =>
                {
                    if (VisibleOnlyOnCSharpProject && !SolutionContainCSharpProject())
                    {
                        var menuCommand = sender as OleMenuCommand;
                        if (menuCommand != null)
                        {
                            menuCommand.Visible = false;
                        }
                    }
                    else if (FeatureToggle.IsRunningLiteVersion)
                    {
                        if (VisibleOnLiteVersion())
                        {
                            OnEnabledOnlyInDebugModeQueryStatus(sender, args);
                        }
                        else
                        {
                            var menuCommand = sender as OleMenuCommand;
                            if (menuCommand != null)
                            {
                                menuCommand.Visible = false;
                            }
                        }
                    }
                    else
                    {
                        OnEnabledOnlyInDebugModeQueryStatus(sender, args);
                    }
                });

            return new OleMenuCommand((a, b) => SafeUserInvokedAction(userInvokedAction), null, statusQueryAndSafetyHandler.Handle, commandId);
        }

        private MenuCommand GetEnabledOnlyInDesignMenuItem(CommandID commandId, Action userInvokedAction)
        {
            return GetTrialProtectedMenuItem(commandId, userInvokedAction, OnEnabledOnlyInDesignModeQueryStatus);
        }

        /// <summary>
        /// Invocation passes through two layers: SafeUserInvokedAction wraps
        /// TrialProtectedUserInvokedAction, which wraps the action. An expired license therefore
        /// shows the trial window instead of running the action.
        /// </summary>
        protected MenuCommand GetTrialProtectedMenuItem(CommandID commandId, Action userInvokedAction,
                                                                EventHandler beforeQueryStatus = null)
        {
            return GetMenuItem(commandId, () => TrialProtectedUserInvokedAction(userInvokedAction), beforeQueryStatus);
        }

        /// <summary>
        /// Virtual so a subclass can change the enable rule; senders that are not an OleMenuCommand
        /// are ignored.
        /// </summary>
        protected virtual void OnEnabledOnlyInDesignModeQueryStatus(object sender, EventArgs e)
        {
            var menuCommand = sender as OleMenuCommand;
            if (menuCommand != null)
            {
                menuCommand.Enabled = VisualStudioServices.Dte.Mode == vsIDEMode.vsIDEModeDesign;
            }
        }

        protected virtual void OnEnabledOnlyInDebugModeQueryStatus(object sender, EventArgs e)
        {
            var menuCommand = sender as OleMenuCommand;
            if (menuCommand != null)
            {
                menuCommand.Enabled = VisualStudioServices.Dte.Mode == vsIDEMode.vsIDEModeDebug;
            }
        }

        /// <summary>
        /// Expiry is checked on each invocation, not when the command is built, so a license that
        /// expires during a session blocks the next click.
        /// </summary>
        private void TrialProtectedUserInvokedAction(Action userInvokedAction)
        {
            try
            {
                if (SafeDebuggerShared.Helpers.License.LicenseAndTrialData.Instance.IsExpired)
                {
                    _aboutWindowPresenter.ShowTrialWindow();
                    return;
                }
                userInvokedAction();
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogException(e);
            }
        }

        /// <summary>
        /// Keeps an exception thrown by the action from escaping into menu dispatch; it is passed
        /// to ErrorNotificationLogger.LogException instead.
        /// </summary>
        private void SafeUserInvokedAction(Action userInvokedAction)
        {
            try
            {
                userInvokedAction();
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogException(e);
            }
        }

        /// <summary>
        /// Status handler for a mode toggle: the item is enabled only in design mode and checked
        /// while the SolvaVexMode setting is Standard.
        /// </summary>
        protected void StandardModeButtonStatusQuery(object sender, EventArgs e)
        {
            var menuCommand = sender as OleMenuCommand;
            if (menuCommand != null)
            {
                OnEnabledOnlyInDesignModeQueryStatus(sender, e);
                menuCommand.Checked = ElviRioSettings.Default.SolvaVexMode == SolvaVexMode.Standard;
            }
        }

        #region Nested type: SafeEventHandler

        /// <summary>
        /// Wraps a status handler so that an exception is logged without the error UI rather than
        /// propagating out of the status query.
        /// </summary>
        private class SafeEventHandler
        {
            private readonly EventHandler _eventHandler;

            public SafeEventHandler(EventHandler eventHandler)
            {
                _eventHandler += eventHandler;
            }

            public void Handle(object sender, EventArgs e)
            {
                try
                {
                    if (_eventHandler != null)
                    {
                        _eventHandler(sender, e);
                    }
                }
                catch (Exception exception)
                {
                    ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(
                        "Exception during querying menu item state", exception);
                }
            }
        }
        #endregion
    }
}
