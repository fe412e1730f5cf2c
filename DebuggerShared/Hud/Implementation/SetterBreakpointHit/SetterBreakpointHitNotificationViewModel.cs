/*
 * Backs the notification shown when a setter breakpoint is hit. It holds the setter's property
 * name, two value view models for this and value, and a delete command that removes the breakpoint
 * found at the last-hit location through BreakpointsManager. Once deleted, the command is disabled
 * and both tooltips switch to a deleted message. SetterBreakpointAdornmentFactory sets
 * PropertyName and clears IsDeleted each time it builds the adornment.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Helpers;
using DebuggerShared.Hud.InterLine;
using DebuggerShared.Services;
using DebuggerShared.Commands.Context;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.UI;
using DebuggerShared.UI.AddSetterBreakpoints;
using DebuggerShared.Visualizer.StatementsVisualization.Model.ExpressionModel;
using Microsoft.CodeAnalysis;
using DebuggerShared.Visualizer.StatementsVisualization.Model;

namespace DebuggerShared.Hud.Implementation.SetterBreakpointHit
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal class SetterBreakpointHitNotificationViewModel : ObservableObject, IInterlineViewModel
    {
        private readonly SetterBreakpointHitHandler _setterBreakpointHitHandler;
        private readonly BreakpointsManager _manager;

        [ImportingConstructor]
        internal SetterBreakpointHitNotificationViewModel(
            ExpressionValuesObtainerFactory expressionValuesObtainerFactory,
            [ImportMany] IEnumerable<IStarsChangedObserver> starsChangedObservers,
            DeleteSetterBreakpointContextCommand deleteCommand,
            EditSetterBreakpointContextCommand editCommand,
            SetterBreakpointHitHandler setterBreakpointHitHandler, BreakpointsManager manager,
            SetterBreakpointWindowController controller)
        {
            try
            {
                // Starts visible; only the IsVisible setter changes it afterwards.
                _isVisible = true;
                // "this" and "value" are the expressions evaluated: the object whose setter runs
                // and the setter's implicit value parameter.
                ThisExpression = new SetterBreakpointValueViewModel(expressionValuesObtainerFactory,
                    starsChangedObservers,
                    "this");
                _manager = manager;
                ValueExpression = new SetterBreakpointValueViewModel(expressionValuesObtainerFactory,
                    starsChangedObservers,
                    "value");
                _setterBreakpointHitHandler = setterBreakpointHitHandler;
                // CanExecute is the negation of IsDeleted.
                DeleteCommand = new RelayCommand(DeleteBreakpoint, _ =>!IsDeleted );
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        /// <summary>
        /// The tooltip text follows IsDeleted, whose setter raises the change notification for it.
        /// </summary>
        public string EditTooltip {
            get
            {
                if (IsDeleted)
                {
                    return "you already deleted this breakpoint";
                }

                return "Edit Setter Breakpoint";
            }
        }

        public string DeleteTooltip
        {
            get
            {
                if (IsDeleted)
                {
                    return "you already deleted this breakpoint";
                }

                return "Remove Setter Breakpoint";
            }
        }

        /// <summary>
        /// Looks up the breakpoint at the location of the last setter hit and removes it, then
        /// marks this view model deleted.
        /// </summary>
        private void DeleteBreakpoint(object o)
        {
            var location = _setterBreakpointHitHandler.GetSetterBreakpointJustHitLocation();
            var additionalData =_setterBreakpointHitHandler.GetSetterBreakpointJustHitAdditionalData();
            var bp = _manager.GetBreakpointOnLocation(location);
            _manager.DeleteBreakpoint(bp);
            IsDeleted = true;
        }

        /// <summary>
        /// Filled in by SetterBreakpointAdornmentFactory from the setter data of the last hit.
        /// </summary>
        public string PropertyName { get; set;}
        public ExpressionViewModel ThisExpression { get; set; }

        public ExpressionViewModel ValueExpression { get; set; }

        private bool _isDeleted;

        /// <summary>
        /// Read only inside this class; each set notifies both tooltips, which depend on it, with
        /// no equality check.
        /// </summary>
        public bool IsDeleted
        {
            private get { return _isDeleted; }
            set
            {
                _isDeleted = value;
                RaisePropertyChanged("DeleteTooltip");
                RaisePropertyChanged("EditTooltip");
            }
        }

        public RelayCommand DeleteCommand { get; set; }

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

        /// <summary>
        /// Fixed answers for IInterlineViewModel: no width expansion from the items below it, and
        /// ExpantionMode.None.
        /// </summary>
        public bool ShouldExpandWidthBasedOnItemsBelowIt
        {
            get { return false; }
        }

        public ExpantionMode ExpantionMode
        {
            get { return ExpantionMode.None; }
        }
    }
}
