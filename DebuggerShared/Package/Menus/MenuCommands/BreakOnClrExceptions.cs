/*
 * Keeps three alternative menu commands, one per exception-break state, in step with the break
 * manager of BreakOnExceptionsEngine, and before Visual Studio 14 also copies their visibility
 * onto buttons of a toolbar. The constructor subscribes to Visual Studio selection events and to
 * the manager's CurrentStateChanged event, creates the commands, then applies the initial state.
 * Each state change goes through UpdateBreakOnExceptionsCommandsState, which shows and enables
 * exactly one of the three commands. UI context events and the command callbacks go through
 * UpdateButtonState instead. Dispose undoes both subscriptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Design;
using System.Linq;
using System.Runtime.InteropServices;

using DebuggerShared.Services;
using DebuggerShared.Services.Exceptions;
using DebuggerShared.Visualizer.Factory;

using Microsoft.VisualStudio;
using VisualStudioServices = DebuggerShared.Services.VisualStudioServices;
using Microsoft.VisualStudio.CommandBars;
using Microsoft.VisualStudio.Shell.Interop;

using SolvaVex.Infrastructure.Common.Extensions;
using SolvaVex.Infrastructure.Common.Interop;
using SolvaVex.Infrastructure.Common.Services;

using SafeDebuggerShared.Services.Telemetries;

namespace DebuggerShared.Package.Menus.MenuCommands
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class BreakOnClrExceptions : MenuCommandBuilderBase, IVsSelectionEvents, IDisposable
    {
        /// <summary>
        /// On versions before Visual Studio 14, the main command is enabled when at least one of
        /// these UI contexts is active. They are converted to cookies once, in the constructor.
        /// </summary>
        private static readonly HashSet<Guid> RequiredUIContextsPreVS14 = new HashSet<Guid> { VSConstants.UICONTEXT_Debugging, VSConstants.UICONTEXT_SolutionExists };

        private readonly MenuCommand _menuCommandBreakOnExceptions;
        private readonly MenuCommand _menuCommandBreakOnExceptionsSome;
        private readonly MenuCommand _menuCommandBreakOnExceptionsNone;
        private readonly BreakOnExceptionsEngine _breakOnExceptionsEngine;
        private readonly IVsMonitorSelection _monitorSelection;
        /// <summary>
        /// Cookie returned by AdviseSelectionEvents; Dispose needs it to unsubscribe.
        /// </summary>
        private readonly uint _selectionEventsCookie;
        private readonly HashSet<uint> _requiredUIContextCookies;
        /// <summary>
        /// Holds every UI context cookie reported active by OnCmdUIContextChanged, including ones
        /// outside the required set. The intersection in UpdateButtonState filters out the others.
        /// </summary>
        private readonly HashSet<uint> _currentlyActiveUIContextCookies = new HashSet<uint>();

        [ImportingConstructor]
        public BreakOnClrExceptions(
            BreakOnExceptionsEngine breakOnExceptionsEngine,
            IAboutWindowPresenter aboutWindowPresenter) : base(aboutWindowPresenter)
        {
            // Any exception is logged rather than rethrown, so the part is still created. Fields
            // assigned after the failing step keep their default values.
            try
            {
                _breakOnExceptionsEngine = breakOnExceptionsEngine;
                _monitorSelection = VisualStudioServices.MonitorSelection;

                // Both this call and the cookie conversion below use _monitorSelection, so they
                // must come after the assignment above.
                _selectionEventsCookie = SubscribeToSelectionEvents();
                _requiredUIContextCookies = new HashSet<uint>(RequiredUIContextsPreVS14.Select(ConvertToUIContextCookie));

                // Keeps the commands in step with later state changes; the initial state is
                // applied at the end of the constructor.
                _breakOnExceptionsEngine.BreakManager.CurrentStateChanged += OnCurrentStateChanged;

                // All three commands run the same action: they record the same telemetry event and
                // call ToggleExceptions. They differ only in which one is visible for the current
                // state. The third argument hands UpdateButtonState to each command as a callback.
                _menuCommandBreakOnExceptions = GetTrialProtectedMenuItem(SolvaVexCommands.BreakOnExceptions, () =>
                {
                    CompositeTelemetryService.Instance.TrackAction(TelemetryAction.FeatureToggleBreakOnAllExceptions, SolvaVexContext.UnknownContext);
                    _breakOnExceptionsEngine.ToggleExceptions();
                }, (s, e) => UpdateButtonState());

                _menuCommandBreakOnExceptionsSome = GetTrialProtectedMenuItem(SolvaVexCommands.BreakOnExceptionsSome, () =>
                {
                    CompositeTelemetryService.Instance.TrackAction(TelemetryAction.FeatureToggleBreakOnAllExceptions, SolvaVexContext.UnknownContext);
                    _breakOnExceptionsEngine.ToggleExceptions();
                }, (s, e) => UpdateButtonState());

                _menuCommandBreakOnExceptionsNone = GetTrialProtectedMenuItem(SolvaVexCommands.BreakOnExceptionsNone, () =>
                {
                    CompositeTelemetryService.Instance.TrackAction(TelemetryAction.FeatureToggleBreakOnAllExceptions, SolvaVexContext.UnknownContext);
                    _breakOnExceptionsEngine.ToggleExceptions();
                }, (s, e) => UpdateButtonState());

                // Must run after all three commands are created above, because it sets properties
                // on each of them.
                UpdateBreakOnExceptionsCommandsState();
            }
            catch (Exception ex)
            {
                DebuggerShared.Services.ErrorNotification.ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        /// <summary>
        /// Yields the same three instances on every enumeration; they are built once in the
        /// constructor.
        /// </summary>
        public override IEnumerable<MenuCommand> GetMenuItems()
        {
            yield return _menuCommandBreakOnExceptions;
            yield return _menuCommandBreakOnExceptionsSome;
            yield return _menuCommandBreakOnExceptionsNone;
        }

        /// <summary>
        /// Before Visual Studio 14, the main command is enabled only while a required UI context is
        /// active. For example, an active debugging cookie alone gives a non-empty intersection and
        /// enables it. On later versions, Enabled is set back to true whenever it is false, even
        /// after UpdateBreakOnExceptionsCommandsState turned it off for a state other than
        /// BreakOnAll.
        /// </summary>
        private void UpdateButtonState()
        {
#pragma warning disable 618
            if (VisualStudioServices.PreVS14)
            {
                _menuCommandBreakOnExceptions.Enabled = _requiredUIContextCookies.Intersect(_currentlyActiveUIContextCookies).Any();
            }
            else if (!_menuCommandBreakOnExceptions.Enabled)
            {
                _menuCommandBreakOnExceptions.Enabled = true;
            }
#pragma warning restore 618
            // The break manager is asked to refresh only while the main command is enabled.
            if (_menuCommandBreakOnExceptions.Enabled)
            {
                _breakOnExceptionsEngine.BreakManager.RefreshCurrentState();
            }
        }

        /// <summary>
        /// Registers this object for IVsSelectionEvents. A failing HRESULT becomes an exception,
        /// which the constructor's catch logs.
        /// </summary>
        private uint SubscribeToSelectionEvents()
        {
            uint cookie;
            var hresult = _monitorSelection.AdviseSelectionEvents(this, out cookie);
            if (hresult != 0)
            {
                Marshal.ThrowExceptionForHR(hresult);
            }

            return cookie;
        }

        /// <summary>
        /// Maps a UI context GUID to the numeric cookie that OnCmdUIContextChanged later reports. A
        /// failing HRESULT throws, as in SubscribeToSelectionEvents.
        /// </summary>
        private uint ConvertToUIContextCookie(Guid guid)
        {
            uint cookie;
            var hresult = _monitorSelection.GetCmdUIContextCookie(ref guid, out cookie);
            if (hresult != 0)
            {
                Marshal.ThrowExceptionForHR(hresult);
            }

            return cookie;
        }

        /// <summary>
        /// Exactly one of the three commands ends up visible and enabled. BreakOnAll selects the
        /// main command, BreakOnNone selects the None command, and any other state value selects
        /// the Some command.
        /// </summary>
        private void UpdateBreakOnExceptionsCommandsState()
        {
            if (_breakOnExceptionsEngine.BreakManager.CurrentState == ExceptionBreakState.BreakOnAll)
            {
                _menuCommandBreakOnExceptions.Visible = true;
                _menuCommandBreakOnExceptionsSome.Visible = false;
                _menuCommandBreakOnExceptionsNone.Visible = false;

                _menuCommandBreakOnExceptions.Enabled = true;
                _menuCommandBreakOnExceptionsSome.Enabled = false;
                _menuCommandBreakOnExceptionsNone.Enabled = false;
            }
            else if (_breakOnExceptionsEngine.BreakManager.CurrentState == ExceptionBreakState.BreakOnNone)
            {
                _menuCommandBreakOnExceptions.Visible = false;
                _menuCommandBreakOnExceptionsSome.Visible = false;
                _menuCommandBreakOnExceptionsNone.Visible = true;

                _menuCommandBreakOnExceptions.Enabled = false;
                _menuCommandBreakOnExceptionsSome.Enabled = false;
                _menuCommandBreakOnExceptionsNone.Enabled = true;
            }
            else
            {
                _menuCommandBreakOnExceptions.Visible = false;
                _menuCommandBreakOnExceptionsSome.Visible = true;
                _menuCommandBreakOnExceptionsNone.Visible = false;

                _menuCommandBreakOnExceptions.Enabled = false;
                _menuCommandBreakOnExceptionsSome.Enabled = true;
                _menuCommandBreakOnExceptionsNone.Enabled = false;
            }

#pragma warning disable CS0618
            // The toolbar copying runs only before Visual Studio 14. It returns early, without
            // error, if the command bars or the bar named "SolvaVex" cannot be found.
            if (VisualStudioServices.PreVS14)
            {
                var cmdBars = VisualStudioServices.Dte.CommandBars as CommandBars;
                if (cmdBars == null) return;
                CommandBar solvavexCommandBar = null;
                foreach (var item in cmdBars)
                {
                    var bar = item as CommandBar;
                    if (bar != null && bar.Name == "SolvaVex")
                    {
                        solvavexCommandBar = bar; //Opt1: There are some CommandBars that are not CommandBar (E.g. Toolbox is a ToolBox not CommandBar)
                        break;
                    }
                }
                if (solvavexCommandBar == null) return;

                CommandBarButton solvaVexCommandBreakOnExceptionsEnable = null;
                CommandBarButton solvaVexCommandBreakOnExceptionsSome = null;
                CommandBarButton solvaVexCommandBreakOnExceptionsNone = null;

                // Buttons are matched by their Index values 7, 8 and 9, so the order of the
                // toolbar decides which button mirrors which command. A button that is not found
                // is skipped.
                foreach (var item in solvavexCommandBar.Controls)
                {
                    var button = item as CommandBarButton; //Opt2: There are some CommandBars that are not CommandBarButton (E.g. popups are CommandBarPopup)
                    if (button == null) continue;
                    if (button.Index == 7)
                    {
                        //Exceptions Must Stop Enable
                        solvaVexCommandBreakOnExceptionsEnable = button;
                    }
                    if (button.Index == 8)
                    {
                        //Exceptions Must Stop Some
                        solvaVexCommandBreakOnExceptionsSome = button;
                    }
                    if (button.Index == 9)
                    {
                        //Exceptions Must Stop None
                        solvaVexCommandBreakOnExceptionsNone = button;
                    }
                }

                // Only visibility is copied to the toolbar buttons; their enabled state is left
                // unchanged.
                if (solvaVexCommandBreakOnExceptionsEnable != null)
                {
                    solvaVexCommandBreakOnExceptionsEnable.Visible = _menuCommandBreakOnExceptions.Visible;
                }

                if (solvaVexCommandBreakOnExceptionsSome != null)
                {
                    solvaVexCommandBreakOnExceptionsSome.Visible = _menuCommandBreakOnExceptionsSome.Visible;
                }

                if (solvaVexCommandBreakOnExceptionsNone != null)
                {
                    solvaVexCommandBreakOnExceptionsNone.Visible = _menuCommandBreakOnExceptionsNone.Visible;
                }
            }
#pragma warning restore CS0618
        }

        /// <summary>
        /// Reverses both subscriptions made in the constructor.
        /// </summary>
        public void Dispose()
        {
            _breakOnExceptionsEngine.BreakManager.CurrentStateChanged -= OnCurrentStateChanged;
            _monitorSelection.UnadviseSelectionEvents(_selectionEventsCookie);
        }

        private void OnCurrentStateChanged(object sender, EventArgs e)
        {
            UpdateBreakOnExceptionsCommandsState();
        }

        /// <summary>
        /// Records whether a UI context became active or inactive, then re-evaluates the main
        /// command. Exceptions are logged and returned as E_FAIL rather than passed to the COM
        /// caller.
        /// </summary>
        public int OnCmdUIContextChanged(uint dwCmdUICookie, int fActive)
        {
            try
            {
                if (fActive != 0)
                {
                    _currentlyActiveUIContextCookies.Add(dwCmdUICookie);
                }
                else
                {
                    _currentlyActiveUIContextCookies.Remove(dwCmdUICookie);
                }
                UpdateButtonState();
                return VSConstants.S_OK;
            }
            catch (Exception ex)
            {
                Logger.SolvaVex.Error("Unexpected exception:\r\n" + ex, ex);
                return VSConstants.E_FAIL;
            }
        }

        /// <summary>
        /// Element value changes and selection changes are ignored; only UI context changes affect
        /// the commands.
        /// </summary>
        int IVsSelectionEvents.OnElementValueChanged(uint elementid, object varValueOld, object varValueNew)
        {
            return VSConstants.S_OK;
        }

        int IVsSelectionEvents.OnSelectionChanged(IVsHierarchy pHierOld, uint itemidOld, IVsMultiItemSelect pMISOld, ISelectionContainer pSCOld, IVsHierarchy pHierNew, uint itemidNew, IVsMultiItemSelect pMISNew, ISelectionContainer pSCNew)
        {
            return VSConstants.S_OK;
        }
    }
}
