/*
 * Builds the keyboard commands for moving around Simplify views: one numbered command for each
 * SimplifyNumbersCommandsEnum value, plus Alt+Up and Alt+Down. A numbered command finds the
 * visible, enabled, initialized view model whose NumericShortcutInt equals the command's one-based
 * position in the enum and toggles its expansion. The arrow commands move the repository's active
 * view model to the previous or next eligible visible one. After either action, old arrow prefixes
 * are stripped and the active model's neighbours get "▲ " or "▼ " before their shortcut text.
 * Status handlers enable a numbered command only when its view model exists, and the arrows only
 * while Simplify is open.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Design;
using DebuggerShared.Hud.Implementation.Simplify;
using DebuggerShared.Package.Commands;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Services.ToolWindows;
using Microsoft.VisualStudio.Shell;
using System;
using System.Linq;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Roslyn;
using DebuggerShared.Visualizer.StatementsVisualization.Model;
using EnvDTE;

namespace DebuggerShared.Package.Menus.MenuCommands
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    class SimplifyCommandsBuilder : MenuCommandBuilderBase
    {
        private readonly CompleteExpressionViewModelRepository _completeExpressionViewModelRepository;

        [ImportingConstructor]
        public SimplifyCommandsBuilder(CompleteExpressionViewModelRepository completeExpressionViewModelRepository,
            IAboutWindowPresenter aboutWindowPresenter) : base(aboutWindowPresenter)
        {
            try
            {
                _completeExpressionViewModelRepository = completeExpressionViewModelRepository;
            }
            catch (System.Exception exception)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI($"Error in MEF ctor", exception);
            }
        }

        public override IEnumerable<MenuCommand> GetMenuItems()
        {
            foreach (SimplifyNumbersCommandsEnum menuCommand in Enum.GetValues(typeof(SimplifyNumbersCommandsEnum)))
            {
                var menuItemCommandId = new CommandID(GuidList.guidVisualizerCmdSet, (int)menuCommand);
                // UpdateNumericShortcutAvailability is attached as the status handler, so the item
                // is enabled or disabled each time the shell queries it.
                yield return GetTrialProtectedMenuItem(menuItemCommandId, () => SimplifyToNavigate((uint)menuItemCommandId.ID),
                    UpdateNumericShortcutAvailability);
            }

            // These are the commands CommandsThief runs in place of other commands bound to Alt+Up
            // Arrow and Alt+Down Arrow.
            var cmdidSimplifyAltUp = new CommandID(GuidList.guidVisualizerCmdSet, (int)SimplifyArrowsCommandsEnum.cmdidSimplifyAltUp);
            yield return GetTrialProtectedMenuItem(cmdidSimplifyAltUp,
                () => NavigateBetweenStatements(SimplifyArrowsCommandsEnum.cmdidSimplifyAltUp), UpdateArrowsAvailability);

            var cmdidSimplifyAltDown = new CommandID(GuidList.guidVisualizerCmdSet, (int)SimplifyArrowsCommandsEnum.cmdidSimplifyAltDown);
            yield return GetTrialProtectedMenuItem(cmdidSimplifyAltDown,
                () => NavigateBetweenStatements(SimplifyArrowsCommandsEnum.cmdidSimplifyAltDown), UpdateArrowsAvailability);
        }

        private void UpdateArrowsAvailability(object sender, EventArgs e)
        {
            var menuItem = sender as OleMenuCommand;
            if (menuItem != null)
            {
                // The arrow items are enabled only while the repository reports Simplify as open.
                menuItem.Enabled = _completeExpressionViewModelRepository.IsSimplifyOpen();
            }
        }

        private void UpdateNumericShortcutAvailability(object sender, EventArgs e)
        {
            var menuItem = sender as OleMenuCommand;
            if (menuItem != null)
            {
                CompleteExpressionViewModel _;
                // TryFindViewModelCommandRelatedTo returns true when no view model matches, so the
                // negation enables the item only when one exists.
                menuItem.Enabled = !TryFindViewModelCommandRelatedTo((uint)menuItem.CommandID.ID, out _);
            }
        }

        private void ShowSimplifyWithShortcutIndex(uint commandMenuId)
        {
            CompleteExpressionViewModel currentVm;
            // The method returns true when nothing was found, so in that case there is nothing to
            // toggle.
            if (TryFindViewModelCommandRelatedTo(commandMenuId, out currentVm)) return;
            currentVm.ToggleExpandedCommand.Execute(currentVm);
            // Expanding or collapsing can change which models carry shortcut text, so the arrow
            // labels are recomputed.
            UpdatePredecessorAndSuccessor();
        }

        /// <summary>
        /// Returns true when no matching view model exists, and false when currentVm was found.
        /// </summary>
        private bool TryFindViewModelCommandRelatedTo(uint commandMenuId, out CompleteExpressionViewModel currentVm)
        {
            Array shortcutsLikeEnumInts = Enum.GetValues(typeof(SimplifyNumbersCommandsEnum));
            // The command's zero-based position in the enum plus one gives the shortcut number;
            // for the third enum value, position 2 becomes index 3, which is matched against
            // NumericShortcutInt 3.
            int index = shortcutsLikeEnumInts.Cast<uint>().FirstIndexWhere((id, index1) => id == commandMenuId) + 1;
            // This is the same enabled-and-initialized filter the arrow navigation uses, so
            // numbers and arrows target the same set.
            var viewModels = _completeExpressionViewModelRepository.GetVisibleViewModels().Where(vm => vm.IsEnabled && vm.IsExpressionDataInitialized).ToList();
            currentVm = viewModels.FirstOrDefault(vm => vm.NumericShortcutInt == index);
            return currentVm == null;
        }

        private void NavigateBetweenStatements(SimplifyArrowsCommandsEnum args)
        {
            var currentVm = _completeExpressionViewModelRepository.ActiveVisualizationViewModel;
            switch (args)
            {
                case SimplifyArrowsCommandsEnum.cmdidSimplifyAltUp:
                    // When no eligible predecessor exists, the active view model stays as it is.
                    var predecessor = _completeExpressionViewModelRepository.GetVisibleViewModels().GetPredecessor(currentVm, (vm) => vm.IsEnabled && vm.IsExpressionDataInitialized);
                    if (predecessor != null)
                    {
                        _completeExpressionViewModelRepository.ActiveVisualizationViewModel = predecessor;
                    }
                    break;
                case SimplifyArrowsCommandsEnum.cmdidSimplifyAltDown:
                    var successor = _completeExpressionViewModelRepository.GetVisibleViewModels().GetSuccessor(currentVm, (vm) => vm.IsEnabled && vm.IsExpressionDataInitialized);
                    if (successor != null)
                    {
                        _completeExpressionViewModelRepository.ActiveVisualizationViewModel = successor;
                    }
                    break;
            }
            // The labels are refreshed even when the active model did not move, so stale arrows
            // are cleared.
            UpdatePredecessorAndSuccessor();
        }

        private void UpdatePredecessorAndSuccessor()
        {
            // Stripping first ensures at most one "▲ " and one "▼ " label after the update.
            RemoveArrowsFromNumericShortcuts();
            var currentVm = _completeExpressionViewModelRepository.ActiveVisualizationViewModel;
            // With no active view model, only the stripping takes effect and no arrows are shown.
            if (currentVm == null) return;
            var predecessor = _completeExpressionViewModelRepository.GetVisibleViewModels().GetPredecessor(currentVm, (vm) => vm.IsEnabled && vm.IsExpressionDataInitialized);
            if (predecessor != null)
            {
                // A neighbour without shortcut text cannot show an arrow, so the label goes to a
                // labelled view model that starts on the same line, if there is one.
                if (predecessor.NumericShortcut == null)
                {
                    // Then find the one in the same line that is shown
                    predecessor = FindShownVMInTheSameSameLine(_completeExpressionViewModelRepository.GetVisibleViewModels(), predecessor);
                }
                if (predecessor != null)
                {
                    // A shortcut of "3" becomes "▲ 3".
                    predecessor.NumericShortcut = "▲ " + predecessor.NumericShortcut;
                }
            }
            var successor = _completeExpressionViewModelRepository.GetVisibleViewModels().GetSuccessor(currentVm, (vm) => vm.IsEnabled && vm.IsExpressionDataInitialized);
            if (successor != null)
            {
                // Then find the one in the same line that is shown
                if (successor.NumericShortcut == null)
                {
                    // The same-line fallback can return null, in which case no "▼ " is shown.
                    successor = FindShownVMInTheSameSameLine(_completeExpressionViewModelRepository.GetVisibleViewModels(), successor);
                }
                if (successor != null)
                {
                    successor.NumericShortcut = "▼ " + successor.NumericShortcut;
                }
            }
        }

        private void RemoveArrowsFromNumericShortcuts()
        {
            // Removes both prefixes from each labelled visible model, turning "▲ 3" back into "3".
            _completeExpressionViewModelRepository.GetVisibleViewModels().Where(vm => vm.NumericShortcut != null).ForEach(
                vm => vm.NumericShortcut = vm.NumericShortcut.Replace("▲ ", string.Empty).Replace("▼ ", string.Empty)
            );
        }

        /// <summary>
        /// Returns the first view model whose expression starts on the same line and has shortcut
        /// text, or null when there is none.
        /// </summary>
        private CompleteExpressionViewModel FindShownVMInTheSameSameLine(IEnumerable<CompleteExpressionViewModel> viewModels, CompleteExpressionViewModel foundViewModel)
        {
            return viewModels.FirstOrDefault(
                model => model.ExpressionBeingVisualized.GetStartLocation().Line == foundViewModel.ExpressionBeingVisualized.GetStartLocation().Line &&
                         model.NumericShortcut != null
            );
        }

        /// <summary>
        /// Exceptions are logged here so they do not propagate out of the command handler.
        /// </summary>
        private void SimplifyToNavigate(uint commandMenuId)
        {
            try
            {
                ShowSimplifyWithShortcutIndex(commandMenuId);
            }
            catch (System.Exception exception)
            {
                ErrorNotificationLogger.LogException(exception);
            }
        }
    }
}
