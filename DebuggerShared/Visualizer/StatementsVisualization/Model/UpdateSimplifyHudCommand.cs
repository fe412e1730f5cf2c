/*
 * ICommand implementations that views bind to in order to show, hide or refresh the expression
 * view models held in a shared CompleteExpressionViewModelRepository. Each accepts only a
 * CompleteExpressionViewModel parameter in CanExecute, and the guarded show command first hands
 * off to the conflicting-options manager when debugger settings clash.
 */
using System;
using System.Windows;
using System.Windows.Input;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Hud.Implementation.Simplify;
using DebuggerShared.Services;

// ReSharper disable InconsistentNaming

namespace DebuggerShared.Visualizer.StatementsVisualization.Model
{
    class UpdateSimplifyHudCommand: ICommand
    {
        private readonly CompleteExpressionViewModelRepository _repository;

        public UpdateSimplifyHudCommand(CompleteExpressionViewModelRepository repository)
        {
            _repository = repository;
        }

        public bool CanExecute(object parameter)
        {
            return parameter is CompleteExpressionViewModel;
        }

        public void Execute(object parameter)
        {
            // The parameter is not used; the whole repository is asked to update.
            _repository.RequestUpdate();
        }

        public event EventHandler CanExecuteChanged;
    }

    class ShowCompleteExpressionViewModelCommand : ICommand
    {
        private readonly CompleteExpressionViewModelRepository _repository;

        public ShowCompleteExpressionViewModelCommand(CompleteExpressionViewModelRepository repository)
        {
            _repository = repository;
        }

        public bool CanExecute(object parameter)
        {
            return parameter is CompleteExpressionViewModel;
        }

        public virtual void Execute(object parameter)
        {
            // The direct cast throws InvalidCastException if Execute receives another parameter
            // type.
            var completeExpressionViewModel = (CompleteExpressionViewModel)parameter;
            // The repository holds a single active model, so this assignment replaces any previous
            // one.
            _repository.ActiveVisualizationViewModel = completeExpressionViewModel;
        }
        public event EventHandler CanExecuteChanged;
    }

    class UnexpandCompleteExpressionViewModelCommand : ICommand
    {
        private readonly CompleteExpressionViewModelRepository _repository;

        public UnexpandCompleteExpressionViewModelCommand(CompleteExpressionViewModelRepository repository)
        {
            _repository = repository;
        }

        public bool CanExecute(object parameter)
        {
            return parameter is CompleteExpressionViewModel;
        }

        public virtual void Execute(object parameter)
        {
            ((CompleteExpressionViewModel)parameter).IsShown = false;
            // The active model is cleared whichever model was active before.
            _repository.ActiveVisualizationViewModel = null;
        }
        public event EventHandler CanExecuteChanged;
    }

    class CompatabilityModeGuardedShowCompleteExpressionViewModelCommand : ShowCompleteExpressionViewModelCommand
    {
        private readonly ConflictingDebuggerOptionsManager _conflictingDebuggerOptionsManager;

        public CompatabilityModeGuardedShowCompleteExpressionViewModelCommand(CompleteExpressionViewModelRepository repository, 
            ConflictingDebuggerOptionsManager conflictingDebuggerOptionsManager )
            : base(repository)
        {
            _conflictingDebuggerOptionsManager = conflictingDebuggerOptionsManager;
        }


        public override void Execute(object parameter)
        {
             // When a conflict is found, the view is not shown in this call even if the user
             // agrees to the fix; a later execution shows it once no conflict remains.
             if (_conflictingDebuggerOptionsManager.IsConflictDetected())
             {
                // Called without the don't-show-again option.
                _conflictingDebuggerOptionsManager.FixConflicts();
                 return;
             }

            base.Execute(parameter);
        }
    }
}
