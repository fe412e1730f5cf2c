/*
 * Keeps one shared, observable list of exception view models for the debugger's exceptions tool
 * window, and shows, refreshes and hides that window. Show adds or updates an entry for the given
 * exception, rebuilds the window's data context around the shared list and selects the matching
 * entry. Entries are CurrentSession when created and become PreviousSession when the debugger
 * returns to design mode. Debugger object IDs link a new exception to entries from earlier
 * sessions. Theme changes refresh every inner exception view model, and the window is hidden when
 * design mode, an empty solution or no solution is observed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Services;
using DebuggerShared.Services.Exceptions;
using DebuggerShared.Services.ToolWindows;
using DebuggerShared.Visualizer.Exceptions.ViewModels;
using System.Collections.ObjectModel;

using DebuggerShared.Services.EventArgs;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Themes;
using JetBrains.Annotations;
using Microsoft.VisualStudio;
using VisualStudioServices = DebuggerShared.Services.VisualStudioServices;
using SolvaVex.Infrastructure.Common;
using ProfilingServerShared;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Helpers;

namespace DebuggerShared.Visualizer.Exceptions
{
    /// <summary>
    ///   Container for View and ViewModel of exceptions
    /// </summary>
    [System.ComponentModel.Composition.PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    [InheritedExport]
    public class ExceptionsVisualizerEngine
    {
        readonly IRoslynServices _roslynServices;
        private readonly IThemingManager _themingManager;
        private readonly SearchMenuFactory _searchMenuFactory;
        /// <summary>
        /// Shared by every ExceptionsDetailsViewModel this class builds, so additions, replacements
        /// and removals reach the window through the ObservableCollection's notifications.
        /// </summary>
        private readonly ObservableCollection<ExceptionsToolWindowViewModel> _exceptionsToolWindowViewModels = new ObservableCollection<ExceptionsToolWindowViewModel>();
        private VSCmdUiContextObserver _cmdUiContextObserver;

        [ImportingConstructor]
        public ExceptionsVisualizerEngine(IRoslynServices roslynServices, IThemingManager themingManager, SearchMenuFactory searchMenuFactory)
        {
            // Any failure during setup is logged without showing UI and swallowed, so an instance
            // is still created, though later fields and subscriptions may then be unset.
            try
            {
                _roslynServices = roslynServices;
                _themingManager = themingManager;
                _searchMenuFactory = searchMenuFactory;
                // Flattens the inner exceptions of every listed entry so each one re-applies the
                // current theme.
                themingManager.ThemeChanged += (sender, args) => _exceptionsToolWindowViewModels.SelectMany(w => w.InnerExceptions).ForEach(ie => ie.UpdateExceptionWindowToMatchCurrentTheme());
                // The observer watches design mode, an empty solution and no solution; a match
                // hides the window through HideToolWindowIfVisible.
                _cmdUiContextObserver = new VSCmdUiContextObserver(VSConstants.UICONTEXT_DesignMode, VSConstants.UICONTEXT_EmptySolution, VSConstants.UICONTEXT_NoSolution);
                _cmdUiContextObserver.OnMatch += OnVisualStudioEventMatchToCriteria;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
            
        }

        void OnVisualStudioEventMatchToCriteria(object sender, System.EventArgs eventArgs)
        {
            HideToolWindowIfVisible();
        }

        public void Show(ISolvaVexExceptionDetails exception)
        {
            // Removing before adding keeps a single OnEnterDesignMode subscription however often
            // Show is called.
            VisualStudioEvents.DebuggerEnterDesignMode -= OnEnterDesignMode;
            VisualStudioEvents.DebuggerEnterDesignMode += OnEnterDesignMode;
            var toolWindow = GetToolWindowPaneWithDataContext(exception);

            toolWindow.WindowFrame.Show();
        }

        private IToolWindowPane<ExceptionsControl> GetToolWindowPaneWithDataContext(ISolvaVexExceptionDetails exception)
        {
            var toolWindow = ToolWindowFactory.GetToolWindow<ExceptionsControl>();
            var exceptionsToolWindowViewModel = AddOrUpdateExceptionViewModel(exception);

            // A fresh details view model wrapping the shared list replaces the data context on
            // every call, and the selection is then set on that new instance.
            toolWindow.ContentControl.DataContext = new ExceptionsDetailsViewModel(_exceptionsToolWindowViewModels);
            ((ExceptionsDetailsViewModel)toolWindow.ContentControl.DataContext).SelectedItem =
                GetPresentedException(exceptionsToolWindowViewModel);

            return toolWindow;
        }

        /// <summary>
        /// Always returns a new CurrentSession view model, but puts it in the list only in some
        /// cases. If no PreviousSession entry has its object ID, earlier-session entries whose IDs
        /// occur in its inner-exception chain are dropped and it is appended. If one does, it
        /// replaces the first such entry unless a CurrentSession entry already has an identical
        /// inner-exception sequence. In that last case the list is unchanged, and
        /// GetPresentedException later selects the existing entry.
        /// </summary>
        public ExceptionsToolWindowViewModel AddOrUpdateExceptionViewModel(ISolvaVexExceptionDetails exception)
        {
            var exceptionsToolWindowViewModel = CreateVM(exception);
            // Passing true lets the debugger create an object ID when the value has none, so the
            // same exception object can be recognised after the session ends.
            exceptionsToolWindowViewModel.ExceptionId = GetExceptionObjectId(exception.ExceptionValue, true);
            foreach (var exceptionViewModel in exceptionsToolWindowViewModel.InnerExceptions)
            {
                exceptionViewModel.CacheExceptionDetails();
            }
            if (!IsObjectIdIsAlreadyPresented(exceptionsToolWindowViewModel.ExceptionId))
            {
                var innerExceptionsId = GetInnerExceptionsObjectIds(exception);
                // Earlier-session entries whose object IDs occur in the new exception's
                // inner-exception chain are dropped before it is appended.
                _exceptionsToolWindowViewModels.RemoveWhere(model => model.RelevanceState == ExceptionRelevanceState.PreviousSession &&
                innerExceptionsId.Contains(model.ExceptionId));
                AddToCollectionOfExceptions(exceptionsToolWindowViewModel);
            }
            else if(!BelongsToCurrentSessionAndHasIdenticalInnerExceptions(exceptionsToolWindowViewModel))
            {
                // The index is found here because IsObjectIdIsAlreadyPresented has just confirmed
                // that a PreviousSession entry with this ID exists.
                var index = _exceptionsToolWindowViewModels.FirstIndexWhere(
                    (presentedException, i) =>
                        presentedException.RelevanceState == ExceptionRelevanceState.PreviousSession &&
                        presentedException.ExceptionId == exceptionsToolWindowViewModel.ExceptionId);
                _exceptionsToolWindowViewModels[index] = exceptionsToolWindowViewModel;
            }

            return exceptionsToolWindowViewModel;
        }

        public ExceptionsToolWindowViewModel CreateVM(ISolvaVexExceptionDetails exception)
        {
            return new ExceptionsToolWindowViewModel(exception, _roslynServices, _themingManager, _searchMenuFactory)
            {
                RelevanceState = ExceptionRelevanceState.CurrentSession
            };
        }

        /// <summary>
        /// Only PreviousSession entries count; a CurrentSession entry with the same ID is not
        /// matched.
        /// </summary>
        private bool IsObjectIdIsAlreadyPresented(string exceptionId)
        {
            return _exceptionsToolWindowViewModels.Any(item => item.RelevanceState == ExceptionRelevanceState.PreviousSession && item.ExceptionId == exceptionId);
        }

        private ExceptionsToolWindowViewModel GetPresentedException(ExceptionsToolWindowViewModel exceptionsToolWindowViewModel)
        {
            // Uses First, so it throws InvalidOperationException if no CurrentSession entry has an
            // equal inner-exception sequence; an equal entry added earlier wins over a later one.
            return _exceptionsToolWindowViewModels.First(item => 
                TrailedExceptionAreEqual(item, exceptionsToolWindowViewModel) && 
                item.RelevanceState == ExceptionRelevanceState.CurrentSession);
        }
        private bool BelongsToCurrentSessionAndHasIdenticalInnerExceptions([NotNull]ExceptionsToolWindowViewModel exceptionToolWindow)
        {
            return  _exceptionsToolWindowViewModels.Any(item => 
                TrailedExceptionAreEqual(item, exceptionToolWindow) && 
                item.RelevanceState == ExceptionRelevanceState.CurrentSession);
        }

        /// <summary>
        /// SequenceEqual requires the same length and pairwise equality in order, judged by
        /// ExceptionViewModelEqualityCompare.
        /// </summary>
        private bool TrailedExceptionAreEqual(ExceptionsToolWindowViewModel item,
            ExceptionsToolWindowViewModel exceptionToolWindow)
        {
            var exceptionViewModelEqualityCompare = new ExceptionViewModelEqualityCompare();
            return item.InnerExceptions.SequenceEqual(exceptionToolWindow.InnerExceptions,
                exceptionViewModelEqualityCompare);
        }


        /// <summary>
        /// Returns an empty string in three cases: the value is not a DebugValue, re-evaluating its
        /// InternalName gives nothing that supports object IDs, or no ID exists and one may not or
        /// cannot be made. Otherwise it returns the existing or newly made ID text.
        /// </summary>
        private static string GetExceptionObjectId(IDataValue exception, bool toGenerateIfHasNotObjectId)
        {
            var dv = exception as DebugValue;
            if (dv == null)
                return string.Empty;

            var result = VisualStudioServices.DteDebugger.EvaluateWithSideEffects(dv.InternalName) as ISupportsObjectId;

            if (result == null)
                return string.Empty;

            if (result.HasObjectId())
                return result.GetObjectIdAsText();

            return toGenerateIfHasNotObjectId && result.CanHaveObjectId() ? result.MakeObjectId() : string.Empty;
        }

        private void AddToCollectionOfExceptions(ExceptionsToolWindowViewModel exceptionsToolWindowViewModel)
        {
            _exceptionsToolWindowViewModels.Add(exceptionsToolWindowViewModel);
        }

        /// <summary>
        /// Every entry becomes PreviousSession, so later exceptions can match these entries only
        /// through object IDs.
        /// </summary>
        private void OnEnterDesignMode(object sender, DebugModeChangedEventArgs e)
        {
            foreach (var exceptionsToolWindowViewModel in _exceptionsToolWindowViewModels)
            {
                exceptionsToolWindowViewModel.RelevanceState = ExceptionRelevanceState.PreviousSession;
            }
        }

        /// <summary>
        /// Shows the window as it is, without touching its data context or the list.
        /// </summary>
        public void Show()
        {
            var toolWindow = ToolWindowFactory.GetToolWindow<ExceptionsControl>();

            toolWindow.WindowFrame.Show();
        }
        private IEnumerable<string> GetInnerExceptionsObjectIds(ISolvaVexExceptionDetails exception)
        {
            var innerExceptionsId = new List<string>();
            // The chain is capped at 500 values. IDs are looked up without creating new ones, and
            // values without an ID give empty strings, which are removed next.
            GetFlattenInnerExceptions(exception.ExceptionValue).Take(500).ToList().ForEach(dv => innerExceptionsId.Add(GetExceptionObjectId(dv, false)));
            innerExceptionsId.RemoveAll(string.IsNullOrEmpty);
            return innerExceptionsId;
        }
        private IEnumerable<IDataValue> GetFlattenInnerExceptions(IDataValue dataValue)
        {
            // Generate walks from dataValue using GetInnerException as the step; that step returns
            // null when there is no further inner exception.
            return dataValue.Generate(GetInnerException);
        }

        private static IDataValue GetInnerException(IDataValue dv)
        {
            // A member that is not a DebugValue, or that holds null, ends the chain.
            var innerException = dv.GetMemberForComparison("InnerException");
            if (!(innerException is DebugValue) || innerException.IsNull)
                return null;
            return innerException;
        }

        /// <summary>
        /// Hide the tool window if it is visible when the visual studio state is matching visibility criteria
        /// </summary>
        private void HideToolWindowIfVisible()
        {
            if (!ToolWindowFactory.ToolWindowExists<ExceptionViewerWindow>())
                return;

            var window = ToolWindowFactory.GetToolWindow<ExceptionsControl>();
            // IsVisible returns an HRESULT, so 0 (S_OK) means the frame is shown; a missing window
            // or frame makes the comparison false.
            if (window?.WindowFrame?.IsVisible() == 0)
            {
                window.WindowFrame.Hide();
            }

        }
    }
}
