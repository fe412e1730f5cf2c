/*
 * Drives the Show All Instances quick-watch window. The user enters a type name, and each
 * evaluation first checks that typeof(name) evaluates. Only then does it ask its own
 * ShowAllInstancesOrchestrator for the instances. The constructor sets the captions, a single Show
 * Instances button and a clear command, then evaluates the given type at once. Recent entries are
 * kept in a static collection shared by every instance of this view model.
 */
using System.Collections.ObjectModel;
using DebuggerShared.Commands.Compare;
using DebuggerShared.Helpers;
using DebuggerShared.Visualizer.DumpHeapVisualizer;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using DebuggerShared.Visualizer.Factory;
using DebuggerShared.Visualizer.WatchTree.Model;
using DebuggerShared.Visualizer.WatchTree.UI.ViewModels;
using ProfilingServerShared;

namespace DebuggerShared.Visualizer.WatchTree.UI.ViewModels
{
    internal class ShowAllInstancesViewModel : QuickWatchViewModelBase
    {
        private readonly ShowAllInstancesOrchestrator _showAllInstancesOrchestrator;

        public ShowAllInstancesViewModel(ShowAllInstancesService engine, string typeName, string propertyToEmphasize,
            IExpressionEvaluator expressionEvaluator, TypeFinder typeFinder)
            : base(expressionEvaluator)
        {
            // When a property name is given, that member of the type is emphasized. When it is
            // null, nothing is emphasized.
            if (propertyToEmphasize != null)
            {
                MemberToEmphasize = new MemberReferenceObjectPath(typeName, propertyToEmphasize);
            }

            // The orchestrator is created here for this view model, not imported as the shared MEF
            // part.
            _showAllInstancesOrchestrator = new ShowAllInstancesOrchestrator(engine, expressionEvaluator, typeFinder);
            AutoExpandRootNode = true;
            ExpressionText = typeName;
            AllowEditing = true;
            WindowTitle = "Show All Instances";
            ComboCaption = "_Type";
            WatchControlCaption = "_Instances";
            Buttons = new System.Collections.Generic.List<ButtonViewModel>()
            {
                new ButtonViewModel()
                {
                    Text = "_Show Instances",
                    Command = GetShowInstancesCommand()
                }
            };
            ClearDataCommand = new RelayCommand(o =>
            {
                // Clearing resets the showAllInstancesResult debugger variable to null.
                _showAllInstancesOrchestrator.Clear();
            });
            // The type is evaluated during construction, so the window opens with results already
            // present.
            Reevaluate(typeName);
        }

        /// <summary>
        /// The list is static, so recent type names are shared across all Show All Instances
        /// windows.
        /// </summary>
        private static readonly ObservableCollection<CodeEditorComboBoxItemViewModel> _recentExpressions = new ObservableCollection<CodeEditorComboBoxItemViewModel>();

        public override ObservableCollection<CodeEditorComboBoxItemViewModel> RecentExpressions
        {
            get { return _recentExpressions; }
        }

        public override bool ShowOnlyTypesInCompletionWindow
        {
            get { return true; }
        }

        public override SolvaVexContext ContextType
        {
            get { return SolvaVexContext.ShowAllInstances; }
        }

        public override bool ShowTypeColumn
        {
            get { return true; }
        }

        protected override IDataValue EvaluateExpression(string expressionText)
        {
            // For "Foo" the check evaluates "typeof(Foo)". An invalid result is renamed to the
            // entered text and returned without enumerating instances.
            IDataValue results = base.EvaluateExpression(string.Format("typeof({0})", expressionText));
            if (results is InvalidDataValue)
            {
                return results.ChangeDisplayName(expressionText);
            }
            return _showAllInstancesOrchestrator.GetAllInstancesOf(expressionText);
        }

        private RelayCommand GetShowInstancesCommand()
        {
            // The command parameter is cast to string and used as the type name. The command can
            // always execute.
            return new RelayCommand(o => Reevaluate((string)o), o => true);
        }
    }
}
