/*
 * Provides the "simplify current line" command, which is enabled only while debugging. It finds
 * the first visible view model whose expression is in the active editor's file and spans the line
 * where the selection begins. It then toggles that model as the repository's active view model.
 * With no active code view or no match, nothing changes.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Design;
using System.Linq;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Hud.Implementation.Simplify;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.StatementsVisualization.Model;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Package.Menus.MenuCommands
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    class ToggleSimplify : MenuCommandBuilderBase
    {
        private readonly CompleteExpressionViewModelRepository _repository;

        [ImportingConstructor]
        public ToggleSimplify(CompleteExpressionViewModelRepository repository,
            IAboutWindowPresenter aboutWindowPresenter) : base(aboutWindowPresenter)
        {
            try
            {
                // Set in the constructor so the flag is already in place when the base class
                // builds or shows the item.
                VisibleOnlyOnCSharpProject = true;
                _repository = repository;
            }
            catch (System.Exception exception)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI($"Error in MEF ctor", exception);
            }
        }

        public override IEnumerable<MenuCommand> GetMenuItems()
        {
            yield return GetEnabledOnlyInDebugMenuItem(SolvaVexCommands.SimplifyCurrentLine, OpenSimplifyOnCurrentLine);
        }

        private void OpenSimplifyOnCurrentLine()
        {
            CompleteExpressionViewModel currentVm = GetSimplifyUnderCaret();
            if (currentVm != null)
            {
                // Invoking the command on the model that is already active clears it, so the same
                // shortcut opens and closes the view.
                if (_repository.ActiveVisualizationViewModel == currentVm)
                {
                    _repository.ActiveVisualizationViewModel = null;
                }
                else
                {
                    _repository.ActiveVisualizationViewModel = currentVm;
                }
            }
        }

        private CompleteExpressionViewModel GetSimplifyUnderCaret()
        {
            var activeCodeView = VisualStudioServices.VsTextManager.GetActiveCodeView();
            // With no code view open there is no caret to match, so null leaves the active model
            // unchanged.
            if (activeCodeView == null) return null;
            DebuggerRegion selection = activeCodeView.GetSelection();
            string path = activeCodeView.GetFullPath();
            return _repository.GetVisibleViewModels().FirstOrDefault(v => path.IsSameFileName(v.ExpressionBeingVisualized.SyntaxTree.FilePath)
                                                                          && v.ExpressionBeingVisualized.GetStartLocation().Line <= selection.BeginLine
                                                                          && v.ExpressionBeingVisualized.GetEndLocation().Line >= selection.BeginLine);
        }

        /// <summary>
        /// Returning true keeps this command in the menu when the lite version is running.
        /// </summary>
        protected override bool VisibleOnLiteVersion()
        {
            return true;
        }

    }
}
