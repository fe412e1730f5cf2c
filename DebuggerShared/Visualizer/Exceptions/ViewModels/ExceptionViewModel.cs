/*
 * Presents one exception from the debugger: its type names, its unescaped message, a call-stack
 * document built by StackTraceFlowDocumentBuilder, web-search menu items and the exception value
 * for a watch control. The static factory creates one ExceptionFrameNavigator and passes it to
 * both the document builder and the view model. As a result, frame links in the document and
 * NavigateToFrame reach the editor the same way. The value is read lazily from the model, and
 * CacheExceptionDetails copies it into a snapshot. The first debugger mode change after
 * construction switches the watch control to that snapshot and removes the event subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Documents;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Extension_Methods.DotNet_Extensions;
using DebuggerShared.Services;
using DebuggerShared.Services.EventArgs;
using DebuggerShared.Services.Exceptions;
using DebuggerShared.Themes;
using DebuggerShared.Visualizer.Factory;
using SolvaVex.Infrastructure.Common;
using ProfilingServerShared;

namespace DebuggerShared.Visualizer.Exceptions.ViewModels
{
    public class ExceptionViewModel : ObservableObject
    {
        private readonly ISolvaVexExceptionDetails _exceptionModel;
        private readonly ExceptionFrameNavigator _exceptionFrameNavigator;
        private DebugValue _exceptionSnapshot;
        private readonly StackTraceFlowDocumentBuilder _documentBuilder;
        private readonly SearchMenuFactory _searchMenuFactory;
        private readonly StackTraceElement _locationWhereExceptionWasThrown;
        private readonly StackTraceElement _locationWhereExceptionWasCaught;
        private FlowDocument _flowDocument;
        /// <summary>
        /// The cast to DebugValue happens only when the value is first read, not in the
        /// constructor.
        /// </summary>
        private Lazy<DebugValue> _exception;
        /// <summary>
        /// Set once, on the first debugger mode change, and never cleared.
        /// </summary>
        private bool _isStale;


        private ExceptionViewModel(ISolvaVexExceptionDetails exceptionModel, ExceptionFrameNavigator exceptionFrameNavigator, StackTraceFlowDocumentBuilder documentBuilder, SearchMenuFactory searchMenuFactory)
        {
            _exceptionModel = exceptionModel;
            // Frames are scanned in the model's order. The first frame with a source file is taken
            // as the throw site and the last as the catch site. Both are null if no frame has a
            // source file, and NavigateToFrame then does nothing.
            _locationWhereExceptionWasThrown = _exceptionModel.CallStack.FirstOrDefault(f => f.HasSourceFile);
            _locationWhereExceptionWasCaught = _exceptionModel.CallStack.LastOrDefault(f => f.HasSourceFile);
            _exceptionFrameNavigator = exceptionFrameNavigator;
            _documentBuilder = documentBuilder;
            _searchMenuFactory = searchMenuFactory;
            _exception = new Lazy<DebugValue>(() => (DebugValue)_exceptionModel.ExceptionValue);
            // The subscription keeps this instance reachable from the event until GoStale removes
            // it.
            VisualStudioEvents.DebuggerModeChanged += OnDebuggerModeChanged;
        }

        public void UpdateExceptionWindowToMatchCurrentTheme()
        {
            // Rebuilds through the setter so that bindings are notified. No highlighted frame is
            // passed, so a frame chosen earlier through NavigateToFrame is not marked in the
            // rebuilt document.
            Document = _documentBuilder.Build(_exceptionModel.CallStack);
        }
        public ISolvaVexExceptionDetails ExceptionModel => _exceptionModel;

        /// <summary>
        /// Before going stale this yields the live value. Afterwards it yields the snapshot, which
        /// is null unless CacheExceptionDetails ran first.
        /// </summary>
        public IEnumerable<IDataValue> ValuesToShowInWatchControl => new[] { _isStale ? _exceptionSnapshot : _exception.Value };

        public string ExceptionType
        {
            get { return _exceptionModel.ExceptionFullName; }
            set { }
        }

        public string ExceptionShortName
        {
            get { return _exceptionModel.ExceptionShortName; }
            set { } 
        }

        public string Message
        {
            get { return _exceptionModel.ExceptionMessage; }
            set { }
        }

        public FlowDocument Document
        {
            // Built on first read without a highlighted frame, then kept until replaced through
            // the setter.
            get { return _flowDocument ?? (_flowDocument = _documentBuilder.Build(_exceptionModel.CallStack)); }
            set
            {
                _flowDocument = value;
                RaisePropertyChanged(GetString.Of(() => Document));
            }
        }

        public IEnumerable<Control> SearchActionItems
        {
            // Each read creates new controls from the factory's menu items.
            get { return _searchMenuFactory.GetMenuItems(GetQueries(_exceptionModel)).Select(vm => vm.CreateControl()); }
        }

        private static IEnumerable<WebSearchContextData> GetQueries(ISolvaVexExceptionDetails model)
        {
            // Two queries are built. One uses the full type name. The other uses the message
            // escaped for a URI, while the raw message is kept for display.
            return new [] {
                new WebSearchContextData(SolvaVexContext.ExceptionTrail) {Query = model.ExceptionFullName, Message = model.ExceptionFullName},
                new WebSearchContextData(SolvaVexContext.ExceptionTrail) {Query = Uri.EscapeUriString(model.ExceptionMessage), Message = model.ExceptionMessage},
            };
        }

        /// <summary>
        /// Must run while the live value can still be read, before the debugger mode changes,
        /// because after that change the watch control shows this snapshot.
        /// </summary>
        public void CacheExceptionDetails()
        {
            // Consume forces the data members to be read before the copy is made.
            _exception.Value.DataMembers.Consume();
            _exceptionSnapshot = (DebugValue)_exception.Value.MakeSnapshotCopy(_exception.Value.DisplayName);
        }

        private void OnDebuggerModeChanged(object sender, DebugModeChangedEventArgs debugModeChangedEventArgs)
        {
            GoStale(); 
        }

        private void GoStale()
        {
            // Raising the change makes the watch control re-read and switch to the snapshot.
            // Unsubscribing means only the first mode change has any effect.
            _isStale = true;
            RaisePropertyChanged(GetString.Of(() => ValuesToShowInWatchControl));
            VisualStudioEvents.DebuggerModeChanged -= OnDebuggerModeChanged;
        }


        /// <summary>
        /// Picks the throw or catch frame, rebuilds the document with that frame highlighted, then
        /// moves the editor there. With no such frame nothing changes.
        /// </summary>
        public void NavigateToFrame(FrameToNavigateTo requestedFrame)
        {
            var callstack = _exceptionModel.CallStack;
            var path = requestedFrame == FrameToNavigateTo.Thrown
                ? _locationWhereExceptionWasThrown
                : _locationWhereExceptionWasCaught;
            if (path != null)
            {
                Document = _documentBuilder.Build(callstack, path);
                _exceptionFrameNavigator.NavigateToFrame(path);
            }
        }

        /// <summary>
        /// Makes the same choice as NavigateToFrame, without rebuilding or navigating.
        /// </summary>
        public StackTraceElement GetPathToNavigateTo(FrameToNavigateTo requestedFrame)
        {
            return requestedFrame == FrameToNavigateTo.Thrown
                ? _locationWhereExceptionWasThrown
                : _locationWhereExceptionWasCaught;
        }

        public override string ToString()
        {
            return _exceptionModel.ExceptionShortName;
        }
        
        public static ExceptionViewModel CreateExceptionViewModel(ISolvaVexExceptionDetails model, IRoslynServices roslynServices, IThemingManager themingManager, SearchMenuFactory searchMenuFactory)
        {
            // The same navigator goes to the document builder and the view model, so clicks in the
            // document and NavigateToFrame both use it.
            var exceptionFrameNavigator = new ExceptionFrameNavigator(new NavigateToFileCommandHandler(VisualStudioServices.Dte));
            var documentBuilder = new StackTraceFlowDocumentBuilder(exceptionFrameNavigator, roslynServices, themingManager);

            return new ExceptionViewModel(model, exceptionFrameNavigator, documentBuilder, searchMenuFactory);
        }
    }
}
