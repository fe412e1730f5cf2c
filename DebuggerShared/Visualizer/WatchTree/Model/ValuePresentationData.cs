/*
 * Backs one value cell of a watch tree node for one column. The values shown are loaded lazily
 * from the containing node for this column. They are cached as a raw array, an observable copy for
 * binding and a concatenated text until InvalidateValuesToShow drops them and raises change
 * events. Editing the text writes the new value into the running program and reloads the tree. The
 * other members choose the cell template, boolean rendering, wand, visualizer space and menus.
 */
using Microsoft.CodeAnalysis;
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SolvaVex.Infrastructure.Common.Extensions;
using ProfilingServerShared;

using System.ComponentModel;
using System.Collections.Generic;
using DataValueSharedInterfaces;
using DebuggerShared.Commands;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Extension_Methods.DotNet_Extensions;
using JetBrains.Annotations;
using System.Collections.ObjectModel;
using System.Linq;
using DebuggerShared.Roslyn;
using DebuggerShared.Services.DebugVisualizers;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Visualizer.Factory;

namespace DebuggerShared.Visualizer.WatchTree.Model
{
    public class ValuePresentationData : INotifyPropertyChanged, ISimplifyResultViewModel
    {
        private NameValuePair[] _valuesToPresent;
        private ObservableCollection<NameValuePair> _bindableValuesToPresent;
        private string _objectText;
        private DebuggerVisualizationSource _visualizationSource;
        private SpecializedDataValue _specializedDataValue;

        public string ColumnName { get; private set; }

        public ValuePresentationData(
            WatchTreeNode containingNode, 
            IDataValue objectToDisplay, 
            string columnName, 
            SpecializedDataValue specializedDataValue)
        {
            ContainingNode      = containingNode;
            ObjectValue         = objectToDisplay;
            CanBeEdited         = CheckCanBeEdited(objectToDisplay);
            ColumnName          = columnName;
            _specializedDataValue = specializedDataValue;
        }

        private bool CheckCanBeEdited(IDataValue objectToDisplay)
        {
            // Editing is offered only for a DebugValue that is not stale, and the ObjectText
            // setter casts ObjectValue to DebugValue.
            var value = objectToDisplay as DebugValue;
            return value != null && !value.IsStale;
        }

        public string ObjectText
        {
            // Building the text also fills the raw values cache, so ValuesToPresent later wraps
            // the same array.
            get { return _objectText ?? (_objectText = StarredValuesObtainer.CreateConcatenatedObjectText(_valuesToPresent ?? (_valuesToPresent = ContainingNode.GetValuesToShowInColumn(ColumnName)))); }
            set
            {
                ((DebugValue)ObjectValue).ChangeValueAtRuntime(value);
                // After the runtime write, all variables are evaluated again and the tree is
                // reloaded; the cached text here is not updated directly.
                ContainingNode.Tree.ReevaluateVariablesAndReload(true);
            }
        }

        [UsedImplicitly]
        public DebuggerVisualizationSource VisualizationSource
        {
            get
            {
                try
                {
                    // A failed creation is logged and returns null without being cached, so the
                    // next read tries again.
                    return _visualizationSource ?? (_visualizationSource = new DebuggerVisualizationSource(ObjectValue));
                }
                catch (Exception e)
                {
                    DebuggerShared.Services.ErrorNotification.ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Can't show visualizers", e);
                    return null;
                }
            }
        }

        public void InvalidateValuesToShow()
        {
            _valuesToPresent = null;
            _objectText = null;
            PropertyChanged.Fire(this, nameof(ObjectText));
            // If the bindable collection was never built, only the raw array and the text are
            // dropped and no change event is raised for the values.
            if (_bindableValuesToPresent == null) return;

            _bindableValuesToPresent = null;
            PropertyChanged.Fire(this, nameof(ValuesToPresent));
        }

        public ValueCellDisplayTemplate DisplayTemplate
        {
            get
            {
                // Compare mode takes precedence, so a boolean shown while comparing uses the
                // inline diff template.
                if (ContainingNode.IsInCompareMode)
                    return ValueCellDisplayTemplate.CompareWithInlineDiff;

                if (_specializedDataValue == SpecializedDataValue.BooleanRedGreen)
                    return ValueCellDisplayTemplate.BooleanRedXGreenV;

                return ValueCellDisplayTemplate.Regular;
            }
        }

        public bool DisplayBooleanValueAsSemiTransparent => true;

        public bool? BooleanValue
        {
            get
            {
                // Matching is exact on the ToString text: "true" maps to true, "false" to false,
                // and anything else, "True" included, to null.
                switch (ObjectValue.ToString())
                {
                    case "true":
                        return true;
                    case "false":
                        return false;
                    default:
                        return null;
                }
            }
        }

        public ObservableCollection<NameValuePair> ValuesToPresent
        {
            get
            {
                _valuesToPresent = _valuesToPresent ?? (_valuesToPresent = ContainingNode.GetValuesToShowInColumn(ColumnName));
                // The observable copy is made once from the cached array and reused until it is
                // invalidated or replaced through the setter.
                _bindableValuesToPresent = _bindableValuesToPresent ?? new ObservableCollection<NameValuePair>(_valuesToPresent);
                return _bindableValuesToPresent;
            }
            set
            {
                _bindableValuesToPresent = value;
                PropertyChanged.Fire(this, nameof(ValuesToPresent));
            }
        }

        /// <summary>
        /// The wand shows only when the node allows it and no shown value is blank or stands for a
        /// type that is not an instantiable reference type. It reads the cached array, so the
        /// values must be loaded first.
        /// </summary>
        public bool ShouldShowWand => 
            ContainingNode.ShowMagicWandVisible &&
                _valuesToPresent.None(vp => 
                    vp.VariableShown is BlankDataValue || 
                    (vp.VariableShown != null && vp.VariableShown.RepresentsType && !vp.VariableShown.GetConcreteType().IsInstantiableReferenceType()));

        public WatchTreeNode ContainingNode { get; private set; }
        public bool LeaveSpaceForMagnifyingGlass
        {
            get
            {
                // Space is dropped only for first-level nodes whose value has no visualizers while
                // the tree shows a collection at its root.
                if (VisualizationSource?.HasVisualizers != true && ContainingNode.Tree.IsShowingCollectionAtRoot && ContainingNode.Depth == 1)
                    return false;

                return true;
            }
        }

        public bool CanBeEdited { get; private set; }

        public IDataValue ObjectValue { get; internal set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The menus are rebuilt on every read from the node's current context data, with 14 by 14
        /// icons; in the Foresee context the context menu also holds the Foresee items. The tree's
        /// row commands follow, then the setter breakpoint and tracepoint menus of a row that has one.
        /// </summary>
        [UsedImplicitly]
        public ObservableCollection<Control> ContextMenuItems => new ObservableCollection<Control>(ContainingNode.Tree.WatchControlMenuFactory.GetMenuItems(ContainingNode.GetContextData())
            .Concat(ContainingNode.Tree.Context == SolvaVexContext.Foresee ? ContainingNode.Tree.ForeseeMenuFactory.GetMenuItems(ContainingNode.GetContextData()) : Enumerable.Empty<MenuItemViewModel>())
            .Concat(GetRowCommandMenuItems(ContainingNode.GetContextData()))
            .Select(vm => vm.CreateControl(14, 14)));

        private IEnumerable<MenuItemViewModel> GetRowCommandMenuItems(WatchContextData context)
        {
            var tree = ContainingNode.Tree;
            yield return CommandMenuItem(tree.AddToTracepointCommand, context, "Add to Tracepoint", "WatchMenu_AddToTracepoint");
            yield return CommandMenuItem(tree.AddToCurrentlyEditedConditionalBreakpointCommand, context, "Add to Breakpoint Condition", "QuickActionsAddBreakpointCondition");
            yield return CommandMenuItem(tree.OpenDiffCompareWindowCommand, context, "Show Differences", "QuickActions_CompareWithLeftSide");

            var etav = context.GetSingleExpressionTextAndValue();
            if (etav == null)
                yield break;

            yield return CommandMenuItem(tree.ShowExceptionTrailContextCommand, etav, "Exception Trail", "ExceptionTrail");
            var setterMenus = (tree.SetterBreakpointCompositeContextCommand.CanExecute(etav) ? tree.BreakpointsMenuFactory.GetMenuItems(etav) : Enumerable.Empty<MenuItemViewModel>())
                .Concat(tree.SetterTracepointCompositeContextCommand.CanExecute(etav) ? tree.TracepointsMenuFactory.GetMenuItems(etav) : Enumerable.Empty<MenuItemViewModel>());
            foreach (var item in setterMenus)
                yield return item;
        }

        /// <summary>Built as OzCommandMenuItemBuilder builds an item: collapsed where the command can't execute.</summary>
        private static MenuItemViewModel CommandMenuItem(OzCommand command, object context, string header, string icon) =>
            command.CanExecute(context)
                ? new MenuItemViewModel { MenuItemType = MenuItemType.Command, Command = command, CommandParameter = context, Header = new RichText(new RichTextFragment(header)), Icon = icon }
                : new MenuItemViewModel { Visibility = Visibility.Collapsed };

        [UsedImplicitly]
        public ObservableCollection<Control> MagicWandMenuItems => new ObservableCollection<Control>(ContainingNode.Tree.WatchControlMenuFactory.GetWandMenuItems(ContainingNode.GetContextData()).Select(vm => vm.CreateControl(14, 14)));

        [UsedImplicitly]
        public bool ContextMenuVisible => ContainingNode.IsInCompareMode;

        public void UpdateRefreshButton(bool forceLoad)
        {
            foreach (var value in _valuesToPresent)
            {
                value.UpdateRefreshButton(forceLoad);
            }
        }

        public IEnumerable<ITypeSymbol> GetTypesOfStarredValues()
        {
            // Yields nothing until this column's values have been loaded.
            return _valuesToPresent?.Where(value => value.VariableShown != null).Select(value => value.VariableShown.GetDeterminingType()) ?? Enumerable.Empty<ITypeSymbol>();
        }
    }
}
