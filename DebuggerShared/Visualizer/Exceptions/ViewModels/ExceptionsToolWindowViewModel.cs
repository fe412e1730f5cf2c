/*
 * View model for one exception entry. It maps the exception and the chain reached through
 * InnerException into InnerExceptions and selects the first entry. It exposes two commands that go
 * to where the exception was thrown and to where it was caught. With no exception it sets an error
 * state instead, and both commands then report that they cannot run.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Extension_Methods.DotNet_Extensions;
using DebuggerShared.Helpers;
using DebuggerShared.Services;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Services.Exceptions;
using DebuggerShared.Themes;
using JetBrains.Annotations;
using SolvaVex.Infrastructure.Common;

namespace DebuggerShared.Visualizer.Exceptions.ViewModels
{
    public class ExceptionsToolWindowViewModel : ObservableObject
    {
        private readonly SearchMenuFactory _searchMenuFactory;

        private ExceptionViewModel _selectedException;
        private ExceptionRelevanceState _relevanceState;
        private string _exceptionId;
        

        public ExceptionsToolWindowViewModel(ISolvaVexExceptionDetails exception, IRoslynServices roslynServices, IThemingManager themingManager
            , SearchMenuFactory searchMenuFactory)
        {
            _searchMenuFactory = searchMenuFactory;
            var exceptionRetrieved = exception != null;
            
            InnerExceptions = new ObservableCollection<ExceptionViewModel>();

            if (exceptionRetrieved)
            {
                TopMostExceptionName = exception.ExceptionShortName;
                // Each exception in the sequence produced by following InnerException is turned
                // into a view model with the same services.
                InnerExceptions.AddRange(exception.Generate(x=>x.InnerException).Select(
                    m => ExceptionViewModel.CreateExceptionViewModel(m, roslynServices, themingManager
                        , _searchMenuFactory))
                    );
            }
            else
            {
                HasError = true;
                ErrorText = "Exception information is not available";
            }

            // Null when no exception was given, since the list is then empty.
            SelectedException = InnerExceptions.FirstOrDefault();
            NavigateToExceptionOrigin = new RelayCommand(OnNavigateToExceptionOrigin, CanNavigateToExceptionOrigin);
            NavigateToExceptionHandled = new RelayCommand(OnNavigateToExceptionHandled, CanNavigateToExceptionHandled);
        }

        public string ExceptionId { get; set; }

        [UsedImplicitly]
        public ICommand NavigateToExceptionOrigin { get; private set; }
        
        [UsedImplicitly]
        public ICommand NavigateToExceptionHandled { get; private set; }

        private bool CanNavigateToExceptionOrigin(object obj)
        {
            // With HasError set, the && stops before Last is called.
            return !HasError && InnerExceptions.Last().GetPathToNavigateTo(FrameToNavigateTo.Thrown) != null;
        }

        private bool CanNavigateToExceptionHandled(object obj)
        {
            return !HasError && IsSecondChanceException();
        }

        /// <summary>
        /// True when the first entry has a thrown path, the last entry has a caught path, and the
        /// two differ as strings.
        /// </summary>
        internal bool IsSecondChanceException()
        {
            var firstExceptionPath = InnerExceptions.First().GetPathToNavigateTo(FrameToNavigateTo.Thrown);
            var secondExceptionPath = InnerExceptions.Last().GetPathToNavigateTo(FrameToNavigateTo.Caught);

            return firstExceptionPath != null && secondExceptionPath != null &&
                firstExceptionPath.ToString() != secondExceptionPath.ToString();
        }

        /// <summary>
        /// Selects the entry before navigating, so the view shows the exception whose frame is
        /// opened.
        /// </summary>
        private void OnNavigateToExceptionOrigin(object obj)
        {
            SelectedException = InnerExceptions.Last();
            SelectedException.NavigateToFrame(FrameToNavigateTo.Thrown);
        }

        private void OnNavigateToExceptionHandled(object obj)
        {
            SelectedException = InnerExceptions.First();
            SelectedException.NavigateToFrame(FrameToNavigateTo.Caught);
        }

        public ObservableCollection<ExceptionViewModel> InnerExceptions { get; set; }

        public bool HasError { get; private set; }

        public string ErrorText { get; private set; }

        public ExceptionViewModel SelectedException
        {
            get { return _selectedException; }
            // Notifies on every set, even when the value is unchanged, unlike RelevanceState.
            set
            {
                _selectedException = value;
                RaisePropertyChanged(GetString.Of(() => SelectedException));
            }
        }

        public ExceptionRelevanceState RelevanceState
        {
            get { return _relevanceState; }
            set
            {
                // An equal value returns early, so no change notification is raised.
                if (_relevanceState == value) return;
                _relevanceState = value;
                RaisePropertyChanged(GetString.Of(() => RelevanceState));
            }
        }

        [UsedImplicitly]
        public string TopMostExceptionName { get; set; }
    }
}
