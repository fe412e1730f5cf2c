/*
 * Controls the setter breakpoint editor. AddSetterBreakpoint turns a debugger value into a
 * function breakpoint on its property setter, reuses the data of any breakpoint already there, and
 * opens the editor window on info.Clone(). UpdateCurrentlyEditedBreakpoint writes edits back
 * through the BreakpointsManager.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Visualizer.TracePoints;
using System;
using DebuggerShared.Services;

namespace DebuggerShared.UI.AddSetterBreakpoints
{
    [Export]
    public class SetterBreakpointWindowController : BreakpointEditorWindowControllerBase<Services.BreakpointInfo, SetterBreakpointEditorViewModel>
    {
        [ImportingConstructor]
        public SetterBreakpointWindowController(BreakpointsManager manager,
            BreakpointOnPropertyHelper helper)
            : base(manager,helper)
        {
            
        }

        /// <summary>
        /// Follows the same steps as the conditional controller. It throws when no window is open,
        /// falls back to the current additional data when given null, and re-registers under the
        /// existing Guid and location.
        /// </summary>
        public void UpdateCurrentlyEditedBreakpoint(Services.BreakpointInfoAdditionalDataBase additionalData) {
            if (CurrentlyEditedBreakpoint == null)
                throw new InvalidOperationException("There is no currently edited tracepoint");

            Services.BreakpointInfoAdditionalDataBase adddata = additionalData
                                                       ?? CurrentlyEditedBreakpoint.AdditionalData;

            Services.BreakpointInfo newBreakpoint = BreakpointsManager.AddOrUpdateBreakpoint(
                CurrentlyEditedBreakpoint.Identifier.Guid,
                CurrentlyEditedBreakpoint.Location, adddata, adddata.UserDefinedCondition);

            SetCurrentlyEditedBreakpoint(newBreakpoint);
        }

        public void AddSetterBreakpoint([JetBrains.Annotations.NotNullAttribute] DebugValue debugValue, bool isNewlyCreated, string condition = "")
        {
            if (debugValue == null)
                throw new ArgumentNullException("debugValue");

            if (!Helper.IsValidForASetterBreakpoint(debugValue))
            {
                throw new ArgumentException("The specified value cannot be assigned with a setter breakpoint!", "debugValue");
            }

            Services.FunctionBreakpointLocation location = new Services.FunctionBreakpointLocation(Helper.GetPropertySetterMethodName(debugValue), 1, 1);

            Services.SetterBreakpointAdditionalData additionalData = Helper.GetAdditionalInfoFromDebugValue<Services.SetterBreakpointAdditionalData>(debugValue, true);

            // When an existing breakpoint is reopened rather than newly created, its additional
            // data replaces the fresh data, so its settings carry over.
            Services.BreakpointInfo existingBreakPointInfo = GetBreakpointOnLocation(location);
            if (existingBreakPointInfo != null && !isNewlyCreated) {
                additionalData = (Services.SetterBreakpointAdditionalData)existingBreakPointInfo.AdditionalData;
            }
            
            Services.BreakpointInfo info = BreakpointsManager.AddSetterBreakpoint(location,
                additionalData);
            // The condition argument is written unless an existing breakpoint is reopened with an
            // empty condition. Example: an existing breakpoint with isNewlyCreated false and
            // condition "" leaves UserDefinedCondition as AddSetterBreakpoint returned it, while
            // condition "value == 5" overwrites it.
            if (existingBreakPointInfo == null || isNewlyCreated || !string.IsNullOrEmpty(condition))
                info.AdditionalData.UserDefinedCondition = condition;

            OpenEditor(info.Clone(), isNewlyCreated);
        }

        /// <summary>
        /// Exposes the manager's lookup by location, which AddSetterBreakpoint uses to find a
        /// breakpoint already on the setter.
        /// </summary>
        public Services.BreakpointInfo GetBreakpointOnLocation(Services.BreakpointLocation location)
        {
            return BreakpointsManager.GetBreakpointOnLocation(location);
        }

        protected override SolvaVexModelessWindow CreateEditorWindow(Services.BreakpointInfo info)
        {
            return CreateWindow<BreakpointEditorWindow>();
        }
    }
}
