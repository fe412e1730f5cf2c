/*
 * Backs one breadcrumb of the results window. It shows the part's operation name, its selection
 * state and whether it is the last crumb. A click is routed to the shared SelectPartCommand, with
 * the part wrapped as context data.
 */
using System.Windows.Input;
using DebuggerShared.Commands.FluentAnalysis;
using DebuggerShared.Helpers;
using DebuggerShared.Hud.Implementation.FluentAnalysis;
using DebuggerShared.Services;

namespace DebuggerShared.Visualizer.FluentAnalysis
{
    /// <summary>
    /// One operator of the query in the results window's breadcrumbs: clicking it selects its part.
    /// </summary>
    internal class FluentBreadcrumbViewModel : ObservableObject
    {
        private readonly FluentPart _fluentPart;
        private readonly IFluentExpressionOrchestrator _fluentOrchestrator;
        private readonly SelectPartCommand _selectPartCommand;
        private ICommand _selectCommand;

        public FluentBreadcrumbViewModel(FluentPart fluentPart, IFluentExpressionOrchestrator fluentOrchestrator, SelectPartCommand selectPartCommand, bool isLast)
        {
            _fluentPart = fluentPart;
            _fluentOrchestrator = fluentOrchestrator;
            _selectPartCommand = selectPartCommand;
            // IsLast is fixed when the crumb is built, so the crumbs must be rebuilt if the chain
            // changes.
            IsLast = isLast;
        }

        public FluentPart FluentPart => _fluentPart;

        public string Name => _fluentPart.OperationName;

        public bool IsLast { get; }

        /// <summary>
        /// The value is read from the part on each get; this class raises no change notification
        /// for it.
        /// </summary>
        public bool IsSelected => _fluentPart.IsSelected;

        /// <summary>
        /// The command is built on first access and then reused. Execute and CanExecute each wrap
        /// the same part in a fresh OpenFluentFlowPartContextData and ignore the command parameter.
        /// </summary>
        public ICommand SelectCommand => _selectCommand ??
            (_selectCommand = new RelayCommand(param => _selectPartCommand.Execute(new OpenFluentFlowPartContextData(_fluentPart)),
                                               param => _selectPartCommand.CanExecute(new OpenFluentFlowPartContextData(_fluentPart))));
    }
}
