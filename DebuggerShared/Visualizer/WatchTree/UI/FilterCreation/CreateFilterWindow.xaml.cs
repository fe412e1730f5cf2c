/*
 * Runs the dialog that sets a filter expression on a collection node of the watch tree. The dialog
 * reads the item type of the collection and passes it to the code editor as a dependency. On OK,
 * or Enter when no completion session is open, it evaluates the expression for each
 * collection-member child and stores the boolean result on that child. It then records the filter,
 * a tooltip and the on state on the node and notifies the tree. The first error shows a message
 * and leaves the dialog open.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Extension_Methods.DotNet_Extensions;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using DebuggerShared.UI;
using DebuggerShared.UI.CodeEditor;
using DebuggerShared.Visualizer.DataTip_replacement;
using DebuggerShared.Visualizer.WatchTree.Model;
using DebuggerShared.Visualizer.WatchTree.UI.FilterCreation.Editor;
using Microsoft.CodeAnalysis;
using ProfilingServerShared;
using SafeDebuggerShared.Services.Telemetries;
using IntellisenseEventKind = DebuggerShared.UI.CodeEditor.IntellisenseSessionEventData.Kind;

namespace DebuggerShared.Visualizer.WatchTree.UI.FilterCreation
{
    /// <summary>
    /// Interaction logic for CreateFilterWindow.xaml
    /// </summary>
    public partial class CreateFilterWindow
    {
        private readonly WatchTreeNode _nodeToFilter;
        private readonly EditorDependencies _dependencies;

        public CreateFilterWindow(CustomExpressionObjectPath expressionToEdit, bool showFuncEvalWarning, string rootVariableExpression, WatchTreeNode nodeToFilter)
        {
            _nodeToFilter = nodeToFilter;

            // Starts as the expression passed in; ApplyFilterAndClose and
            // TryToApplyCollectionFilter read its InternalName and evaluate it.
            FilterExpression = expressionToEdit;
            
            var nodeToFilterType = _nodeToFilter.GetValuesCommonBaseClass();
            // The item type of the collection is derived from the common base type of the node's
            // values.
            var typeOfObjsInCollection = nodeToFilterType.GetTypesOfItemsInIEnumerable();

            _dependencies = new EditorDependencies
            {
                Items = new EditorDependenciesCollection
                {
                    new EditorDependency
                    {
                        // The editor receives the item type as C# display text under the key
                        // NodeToFilter.
                        Key = "NodeToFilter", Value = typeOfObjsInCollection.ToDisplayString(SymbolDisplayFormat.CSharpErrorMessageFormat)
                    }
                }
            };

            // Set before InitializeComponent so the markup's bindings see this window from the
            // start.
            DataContext = this;
            InitializeComponent();

            TypeOfObjsInCollectionText.Text = typeOfObjsInCollection.Name; // Use the user friendly "dynamic" here
            UnderlinedExpression.ToolTip = rootVariableExpression;

            if (showFuncEvalWarning)
            {
                FuncEvalWarning.Visibility = Visibility.Visible;
            }

            // Handle the intellisense session end.
            VisualStudioServices.ComponentModel.GetService<EditorEventAggregator>().GetEvent<IntellisenseSessionEventData>(txtEditor.TextView).AsWeakEventStreamFor(this)
                .Where(eventData => eventData.EventKind == IntellisenseEventKind.SessionEnd &&
                                    !eventData.Handled && !eventData.HasActiveCompletionSession &&
                                    (eventData.Key == Key.Return || eventData.Key == Key.Return))
                .Subscribe(_ => { ApplyFilterAndClose(); });

            // On every size change the dialog is placed again relative to the data tip window.
            var dataTipProvider = VisualStudioServices.ComponentModel.GetService<DataTipProviderFactory>().GetDataTipProvider();

            this.SizeChanged += (sender, args) =>
                                    {
                                        this.PositionWindowRelativeToOtherWindow(dataTipProvider.Window);
                                    };
        }

        public CustomExpressionObjectPath FilterExpression { get; private set; }

        public EditorContentType EditorSpecification => FilterCreationEditorCSharpType.Instance;

        public EditorDependencies Dependencies => _dependencies;

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            ApplyFilterAndClose();

            CompositeTelemetryService.Instance.TrackAction(TelemetryAction.SetFilterExpressionForCollection);
        }

        private void ApplyFilterAndClose()
        {
            // A filter equal to "[obj]" is rejected with a message and the dialog stays open.
            if (FilterExpression.InternalName == "[obj]")
            {
                MessageBox.Show(this, @"Please enter a custom expression.", @"Error in Filter Expression", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // On any evaluation error the dialog stays open for the expression to be corrected.
            if (TryToApplyCollectionFilter())
            {
                Close();
            }
        }

        private bool TryToApplyCollectionFilter()
        {
            // Go over all direct children of the node to apply the filter to and apply it.

            var countOfItemsToFilter = 0;
            var countOfItemsThatWerentFiltered = 0;

            foreach (var child in _nodeToFilter.Children)
            {
                // Only collection-member children are evaluated; starred and custom-expression
                // children keep their filter flag.
                if (child.RepresentsCollectionMember)
                {
                    child.LoadValueForEachColumn();
                    // Single() requires exactly one column and throws otherwise.
                    var childDataValue = child.GetValuesShownInNode().Single();
                    var evaluatedObject = FilterExpression.EvaluateFor(childDataValue, false);

                    // An error stops the loop at once; children evaluated before it keep their new
                    // flag, and the node's filter state is not set.
                    if (evaluatedObject is InvalidDataValue)
                    {
                        ReportFilterExpressionError(evaluatedObject.ToString(), countOfItemsToFilter);
                        return false;
                    }

                    if (!evaluatedObject.GetDeterminingType().Is(typeof(bool)))
                    {
                        ReportFilterExpressionError("Expression did not return a boolean value.", countOfItemsToFilter);
                        return false;
                    }

                    // A false result hides this child through MatchesCollectionFilter.
                    child.MatchesCollectionFilter = (bool)evaluatedObject.PrimitiveValue;
                    countOfItemsToFilter++;

                    if (child.MatchesCollectionFilter)
                    {
                        countOfItemsThatWerentFiltered++;
                    }
                }
            }

            _nodeToFilter.FilterExpression = FilterExpression;
            // Tooltip example: 10 members of which 7 evaluated true gives "7 of 10 items shown".
            _nodeToFilter.FilterTooltipText = string.Format("Filter: \"{0}\" \r\n{1} of {2} items shown.", FilterExpression.InternalName, countOfItemsThatWerentFiltered, countOfItemsToFilter);
            _nodeToFilter.IsCollectionFilterOn = true;

            _nodeToFilter.Tree.RaiseCollectionFilteringChanged();

            return true;
        }

        private void ReportFilterExpressionError(string errorMessage, int expressionIndex)
        {
            // The index is the count of members evaluated before the failing one, i.e. its
            // zero-based position among collection members.
            var errorString = string.Format("An error occured while evaluating the filter expression on item [{0}]:\r\n\r\n{1}", expressionIndex, errorMessage);
            MessageBox.Show(this, errorString, @"Error in Filter Expression", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private void Cancel_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
