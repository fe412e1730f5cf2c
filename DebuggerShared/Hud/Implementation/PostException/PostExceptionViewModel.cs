/*
 * Supplies the data for the banner shown where an exception is in scope. UpdateViewModel records
 * the node's file, line, column and node, then pulls the current exception from the interceptor
 * and fills the type, message, exception count, exception chain view model and break flag. The
 * commands act on that state: jump to where the last listed exception was thrown, open the
 * exception trail, skip the current line, or toggle breaking on the current exception. One shared
 * instance serves all callers, so each UpdateViewModel call overwrites the previous location and
 * exception.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Hud.InterLine;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Extensions;
using DebuggerShared.Helpers;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Services.Exceptions;
using DebuggerShared.Services.ExceptionInterceptor;
using DebuggerShared.Visualizer.Controller;
using DebuggerShared.Visualizer.Exceptions;
using DebuggerShared.Visualizer.Exceptions.ViewModels;
using JetBrains.Annotations;
using SafeDebuggerShared.Visualizer.Controller;

namespace DebuggerShared.Hud.Implementation.PostException
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal partial class PostExceptionViewModel : ObservableObject, IDisposable, IInterlineViewModel
    {
        private readonly IExceptionInterceptor _exceptionInterceptor;
        private readonly ExceptionsVisualizerEngine _exceptionsVisualizerEngine;
        private readonly ExceptionBreakManager _breakManager;
        private ISolvaVexExceptionDetails _exceptionInScope;

        public ExceptionsToolWindowViewModel InnerExceptionsViewModel { get; set; }

        [ImportingConstructor]
        public PostExceptionViewModel(ExceptionInterceptorFactory exceptionInterceptorFactory, ExceptionsVisualizerEngine exceptionsVisualizerEngine,
                                      DebugController debugController, ExceptionBreakManager breakManager,
                                      IRoslynServices roslynServices)
        {
            // Failures are logged without showing the error UI, so the constructor does not throw.
            try
            {
                _exceptionInterceptor = exceptionInterceptorFactory.GetOrCreate();
                _exceptionsVisualizerEngine = exceptionsVisualizerEngine;
                _breakManager = breakManager;
                NavigateToExceptionOrigin = new RelayCommand(OnNavigateToExceptionOrigin, CanNavigateToExceptionOrigin);

                ExceptionTrailCommand = new RelayCommand(ShowExceptioTrail);
                // Skip acts on CurrentNode as it stands when executed, so it relies on
                // UpdateViewModel having run.
                SkipCommand = new RelayCommand(o => ExceptionHudUtils.SkipLine(CurrentNode), CanExcecuteSkip);
                // Enabled only while the interceptor reports a current exception.
                ToggleBreakOnCurrentExceptionCommand = new RelayCommand(ToggleBreakOnException, _ => _exceptionInterceptor.CurrentExceptionInfo.HasValue);
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        void ToggleBreakOnException(object obj)
        {
            IsBreakingOnException = !IsBreakingOnException;
        }

        private bool _isBreakingOnException;

        /// <summary>
        /// Every set, even to the same value, is forwarded to the break manager before the change
        /// is announced.
        /// </summary>
        public bool IsBreakingOnException
        {
            get { return _isBreakingOnException; }
            set
            {
                _isBreakingOnException = value;
                _breakManager.SetBreakOnCurrentException(value);
                RaisePropertyChanged("IsBreakingOnException");
            }
        }

        public bool IsShownBelow
        {
            get { return false; }
        }

        private bool _exceptionInformationRetrieved;

        public bool ExceptionInformationRetrieved
        {
            get { return _exceptionInformationRetrieved; }
            set
            {
                _exceptionInformationRetrieved = value;
                RaisePropertyChanged("ExceptionInformationRetrieved");
            }
        }

        private void ShowExceptioTrail(object obj)
        {
            if (_exceptionInScope != null)
            {
                _exceptionsVisualizerEngine.Show(_exceptionInScope);
            }
        }

        [UsedImplicitly]
        public RelayCommand NavigateToExceptionOrigin { get; private set; }
        public RelayCommand ExceptionTrailCommand { get; private set; }
        public RelayCommand SkipCommand { get; private set; }
        public RelayCommand ToggleBreakOnCurrentExceptionCommand { get; private set; }

        /// <summary>
        /// Enabled only after an exception chain was loaded and the thrown frame of its last entry
        /// (the opposite end from OuterMostException) points somewhere other than the current
        /// location.
        /// </summary>
        private bool CanNavigateToExceptionOrigin(object obj)
        {
            if (InnerExceptionsViewModel == null)
            {
                return false;
            }
            var path = InnerExceptionsViewModel.InnerExceptions.Last().GetPathToNavigateTo(FrameToNavigateTo.Thrown);
            return path != null && IsNotTheSamePath(path);
        }

        /// <summary>
        /// True when the frame is in another file, has no line number, or is on a different line.
        /// For example, the same file with LineNumber 42 and CurrentLine 42 gives false.
        /// </summary>
        private bool IsNotTheSamePath(StackTraceElement path)
        {
            if (!path.SourceFile.IsSameFileName(FileName))
                return true;
            int? lineNumber = path.LineNumber;
            var isLine = lineNumber == CurrentLine;
            return !lineNumber.HasValue || !isLine;
        }

        private void OnNavigateToExceptionOrigin(object o)
        {
            // Delegates to the exception chain view model's own navigation command.
            InnerExceptionsViewModel.NavigateToExceptionOrigin.Execute(null);
        }

        private void UpdateViewModelWithExceptionData()
        {
            // IsVisible is reset to false first, so listeners get a false notification before the
            // new value even when an exception is still present.
            IsVisible = false;
            _exceptionInScope = _exceptionInterceptor.GetCurrentException();
            IsVisible = _exceptionInScope != null;
            ExceptionType = IsVisible ? _exceptionInScope.ExceptionShortName : null;
            InnerExceptionsViewModel = IsVisible ? _exceptionsVisualizerEngine.CreateVM(_exceptionInScope) : null;
            OuterMostException = IsVisible ? InnerExceptionsViewModel.InnerExceptions.First() : null;
            // The field is written directly, not through IsBreakingOnException, so reading the
            // state does not call SetBreakOnCurrentException back; the change is announced
            // manually below.
            _isBreakingOnException = _breakManager.GetBreakOnCurrentException();
            // With no exception in scope the count falls back to 1 and the message to empty.
            ExceptionsCount = IsVisible ? InnerExceptionsViewModel.InnerExceptions.Count : 1;
            Message = IsVisible ? _exceptionInScope.ExceptionMessage : string.Empty;
            RaisePropertyChanged("IsBreakingOnException");
            RaisePropertyChanged("Message");
            RaisePropertyChanged("InnerExceptionsViewModel");
            // Only SkipCommand is asked to re-query CanExecute here.
            SkipCommand.RaiseCanExecuteChanged();
        }

        private ExceptionViewModel _outerMostException;

        public ExceptionViewModel OuterMostException
        {
            get { return _outerMostException; }
            set
            {
                _outerMostException = value;
                RaisePropertyChanged("OuterMostException");
            }
        }

        private bool _isVisible;

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                _isVisible = value;
                RaisePropertyChanged("IsVisible");
            }
        }

        public bool ShouldExpandWidthBasedOnItemsBelowIt
        {
            get { return false; }
        }

        public ExpantionMode ExpantionMode
        {
            get { return ExpantionMode.None; }
        }

        private int _exceptionsCount;

        public int ExceptionsCount
        {
            get { return _exceptionsCount; }
            set
            {
                _exceptionsCount = value;
                RaisePropertyChanged("ExceptionsCount");
            }
        }

        private string _exceptionType;

        public string ExceptionType
        {
            get { return _exceptionType; }
            set
            {
                _exceptionType = value;
                RaisePropertyChanged("ExceptionType");
            }
        }

        private string _message;

        public string Message
        {
            // The message is stored as given, and newlines are removed only when it is read.
            get { return _message.RemoveNewLines(); }
            set
            {
                _message = value;
                RaisePropertyChanged("Message");
            }
        }

        private string _fileName;

        public string FileName
        {
            get { return _fileName; }
            set
            {
                _fileName = value;
                RaisePropertyChanged("FileName");
            }
        }

        public int CurrentLine { get; set; }

        /// <summary>
        /// Entry point for each refresh. The location fields are set before
        /// UpdateViewModelWithExceptionData because the navigation check compares against FileName
        /// and CurrentLine.
        /// </summary>
        public void UpdateViewModel(SyntaxNode syntaxNode)
        {
            FileName = syntaxNode.SyntaxTree.FilePath;
            CurrentLine = syntaxNode.GetStartLocation().Line;
            CurrentNode = syntaxNode;
            CurrenColumn = syntaxNode.GetStartLocation().Column;
            UpdateViewModelWithExceptionData();
        }

        private SyntaxNode _currentNode;

        public SyntaxNode CurrentNode
        {
            get { return _currentNode; }
            set
            {
                _currentNode = value;
                RaisePropertyChanged("CurrentNode");
            }
        }

        private int _currenColumn;

        public int CurrenColumn
        {
            get { return _currenColumn; }
            set
            {
                _currenColumn = value;
                RaisePropertyChanged("CurrenColumn");
            }
        }

        public void Dispose()
        {
        }
    }
}
