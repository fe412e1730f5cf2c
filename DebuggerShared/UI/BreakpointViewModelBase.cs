/*
 * Base view model for the dialogs that create or edit a breakpoint. It holds the setter-breakpoint
 * fields that the dialog binds to, and each of them raises change notification. OK runs the
 * derived UpdateBreakpointAndClose when CanExecuteOk allows it. Cancel closes the dialog with a
 * false result, and Go To Definition opens the breakpoint's resolved location, or else the member
 * named by ClassName and PropertyName. Derived classes supply the edited breakpoint and respond to
 * selection changes through OnCurrentlyEditedBreakpointChanged. Before a setter breakpoint is
 * created where its source cannot be located while Just My Code is on, the user is asked to turn
 * that option off.
 */
using DebuggerShared.Extension_Methods;
using DebuggerShared.Helpers;
using DebuggerShared.Package;
using DebuggerShared.Services;
using DebuggerShared.UI.AddSetterBreakpoints;
using EnvDTE90a;

namespace DebuggerShared.UI
{
    /// <summary>
    /// a base class for view models that implement the UI for creating or editing breakpionts (pro version)
    /// </summary>
    /// <typeparam name="TBreakpoint">the type of breakpoint info this view model uses</typeparam>
    public abstract class BreakpointViewModelBase<TBreakpoint> : SolvaVexDialogViewModelBase where TBreakpoint : BreakpointInfoBase
    {
        #region Private members
        private bool _isASetterBreakpoint;
        private bool _isSpecificInstanceSelectionEnabled;
        private string _className;
        private string _propertyName;
        private BreakpointTargetType _selectedTargetType;
        private System.Windows.Visibility _conditionCheckBoxVisibility;
        #endregion
        #region Protected Members
        /// <summary>
        /// breakpoint locator for checking breakpoint location
        /// </summary>
        protected BreakpointLocator _breakpointLocator;
        /// <summary>
        /// Used only by Go To Definition, when the edited breakpoint has no resolved location.
        /// </summary>
        private readonly INavigationEngine _navigationEngine;
        #endregion
        #region Constructors
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="helper">BreakpointOnPropertyHelper, parsing properties into breakpoints</param>
        /// <param name="breakpointLocator">BreakpointLocator used to locate the best position for breakpoints / generate file locations</param>
        /// <param name="navigatinEngine">The navigatin engine to be used for going to the property/property setter being breakpointed or edited</param>
        public BreakpointViewModelBase(BreakpointOnPropertyHelper helper, BreakpointLocator breakpointLocator, INavigationEngine navigatinEngine)
        {
            // The debugger object is read once at construction and kept for the derived classes.
            Debugger = VisualStudioServices.DteDebugger;
            Helper = helper;
            // OK delegates the actual work to the derived class. Its enabled state comes from the
            // virtual CanExecuteOk.
            OkCommand = new RelayCommand(_ => UpdateBreakpointAndClose(), _ => CanExecuteOk());
            _breakpointLocator = breakpointLocator;
            _navigationEngine = navigatinEngine;
        }
        #endregion
        #region Abstract methods
        /// <summary>
        /// implement in derived - creates the appropriate breakpoint type and filters it into the debugger
        /// </summary>
        protected abstract void UpdateBreakpointAndClose();
        /// <summary>
        /// Handles changes in the currently edited breakpoint based on selection in the UI
        /// </summary>
        public abstract void UpdateViewedBreakpoint(TBreakpoint infoBreakpoint);
        /// <summary>
        /// returns the breakpoint object currently edited by the UI
        /// </summary>
        public abstract BreakpointInfoBase CurrentlyEditedBreakpoint { get; }
        #endregion
        #region Properties
        /// <summary>
        /// The OK command (action invoked on OK button)
        /// </summary>
        public System.Windows.Input.ICommand OkCommand { get; set; }
        /// <summary>
        /// cached COM object for debugger settings
        /// </summary>
        protected Debugger4 Debugger { get; private set; }
        /// <summary>
        /// cached pointer to breakpoint view model's behavior for determining breakpoint type
        /// </summary>
        protected BreakpointOnPropertyHelper Helper { get; private set; }
        /// <summary>
        /// the explanation sentence describing the breakpoint/tracepoint to be added
        /// </summary>
        public string Sentence { get; set; }
        /// <summary>
        /// Controls the visiblility of the Condition checkbox, based on whether we have an actual expression to assign to the breakpoint Condition
        /// </summary>
        public System.Windows.Visibility ConditionCheckBoxVisibility
        {
            get
            {
                return _conditionCheckBoxVisibility;
            }
            protected set
            {
                // This setter raises no change notification, so a binding reads only the value
                // that was present when the binding read it.
                _conditionCheckBoxVisibility = value;
            }
        }
        /// <summary>
        /// determines whether clicking the OK button can execute
        /// </summary>
        /// <returns></returns>
        protected virtual bool CanExecuteOk()
        {
            // By default OK is always enabled. Derived classes override this to require valid
            // input.
            return true;
        }
        #endregion
        #region bindings

        /// <summary>
        /// Getter/setter for whether this is a setter breakpoint or a targeted breakpoint at any location
        /// </summary>
        public bool IsASetterBreakpoint
        {
            get
            {
                return _isASetterBreakpoint;
            }
            set
            {
                // Setting the same value returns early, so no redundant notification is raised.
                // The property name comes from an expression, so it follows renames.
                if (value == _isASetterBreakpoint)
                    return;
                _isASetterBreakpoint = value;
                RaisePropertyChanged(Extension_Methods.DotNet_Extensions.GetString.Of(() => IsASetterBreakpoint));
            }
        }

        /// <summary>
        /// Getter/setter for whether is is possible to filter the breakpoint based on a specific instance of the object on which it is to hit (only for regular (non-setter) property breakpoints)
        /// </summary>
        public bool IsSpecificInstanceSelectionEnabled
        {
            get
            {
                return _isSpecificInstanceSelectionEnabled;
            }
            set
            {
                if (value == _isSpecificInstanceSelectionEnabled)
                    return;
                _isSpecificInstanceSelectionEnabled = value;
                RaisePropertyChanged(Extension_Methods.DotNet_Extensions.GetString.Of(() => IsSpecificInstanceSelectionEnabled));
            }
        }
        /// <summary>
        /// Getter/setter for the name of the property to which a setter breakpoint is being attached
        /// </summary>
        public string PropertyName
        {
            get
            {
                return _propertyName;
            }
            set
            {
                if (value == _propertyName)
                    return;
                _propertyName = value;
                RaisePropertyChanged(Extension_Methods.DotNet_Extensions.GetString.Of(() => PropertyName));
            }
        }
        /// <summary>
        /// Getter/setter for the containing class name for settter breakpoints
        /// </summary>
        public string ClassName
        {
            get
            {
                return _className;
            }
            set
            {
                if (_className == value)
                    return;
                _className = value;
                RaisePropertyChanged(Extension_Methods.DotNet_Extensions.GetString.Of(() => ClassName));
            }
        }

        /// <summary>
        /// Getter/setter for the currently selected breakpoint target type (which document)
        /// </summary>
        public BreakpointTargetType SelectedTargetType
        {
            get
            {
                return _selectedTargetType;
            }
            set
            {
                // There is no equality check here, so every assignment raises change notification,
                // even when the value is the same.
                _selectedTargetType = value;
                RaisePropertyChanged(Extension_Methods.DotNet_Extensions.GetString.Of(() => SelectedTargetType));
            }
        }
        /// <summary>
        /// The action to apply when clicking the Cancel button
        /// </summary>
        public System.Windows.Input.ICommand CancelCommand
        {
            get
            {
                // Each read of this property returns a new command instance.
                return new RelayCommand((__) => {
                    OnCancel();

                });
            }
        }

        /// <summary>
        /// Closes the dialog, stating explicitly that it was closed due to Cancellation
        /// </summary>
        protected virtual void OnCancel()
        {
            OnClosed(false); // changes are not accepted
        }
        
        /// <summary>
        /// The action to apply when selecting Go To Definition for Property or Property Setter
        /// </summary>
        public System.Windows.Input.ICommand GoToDefinitionCommand
        {
            get
            {
                // Navigation prefers the resolved file location and falls back to looking up the
                // member by class and property name.
                return new RelayCommand(_ =>
                {
                    var bp = CurrentlyEditedBreakpoint;
                    if (bp.ActualLocation != null)
                    {
                        VisualStudioNavigation.GoToFileLocation(bp.ActualLocation.FilePath, bp.ActualLocation.Location);
                    }
                    else
                    {
                        _navigationEngine.GoToMemberDefinition(ClassName, PropertyName);
                    }

                }, _ => CurrentlyEditedBreakpoint != null);
            }
        }

        #endregion
        #region Protected Methods
        /// <summary>
        /// handles event raised when the UI's selection of breakpoint to edit changes
        /// </summary>
        protected void OnCurrentlyEditedBreakpointChanged(object sender, CurrentEditedBreakpointChangedEventArgs<TBreakpoint> e)
        {
            // Passes the newly selected breakpoint to the derived class.
            UpdateViewedBreakpoint(e.Info);
        }

        /// <summary>
        /// removes user code debugger option if src file isn't found
        /// </summary>
        protected bool ConfirmCreatingSetterBreakpointIfNonUserCode(BreakpointInfoBase breakpoint, string className)
        {
            var DebuggerInternal = VisualStudioServices.DebuggerInternal;
            // A value of 1 means Just My Code is on. Any other value returns true at once, with no
            // prompt.
            if (DebuggerInternal.GetDebuggerOption(Services.Debugger.DEBUGGER_OPTIONS.Option_JustMyCode) == 1u)//JMC
            {
                // we have to check if we found the source file
                if (_breakpointLocator.LocateBreakpoint(breakpoint.Location) == null)
                {
                    var result = SolvaVexMessageBoxWindow.Show("Creating a Setter Breakpoint",
                        $"You do not have the source code for '{className}'. \n" +
                        $"'Just My Code' debugger option will be disabled in order to create the breakpoint.", null,
                        null, System.Windows.MessageBoxButton.OKCancel);
                    if (result == System.Windows.MessageBoxResult.OK)
                    {
                        // Turns off the debugger option itself, not only for this breakpoint, and
                        // then lets creation continue.
                        DebuggerInternal.SetDebuggerOption(Services.Debugger.DEBUGGER_OPTIONS.Option_JustMyCode, 0);
                        return true;
                    }
                    else
                    {
                        // Any answer other than OK closes the dialog as cancelled, and the false
                        // return tells the caller to stop creating the breakpoint.
                        OnCancel();
                        return false;// abort breakpoint creation
                    }
                }
            }
            else
            {
                return true;
            }
            return true;
        }   
    #endregion
    }
}
