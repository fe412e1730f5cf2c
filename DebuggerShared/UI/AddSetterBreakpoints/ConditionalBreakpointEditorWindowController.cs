/*
 * Controls the conditional breakpoint editor. AddConditionalBreakpoint registers a file breakpoint
 * under a fresh Guid and opens the editor on it. UpdateCurrentlyEditedBreakpoint re-registers the
 * edited breakpoint with new data. Two helpers let callers append text to the condition being
 * edited. The Shared creation policy gives importers in the container the same controller, so the
 * view model and the completion strategy see the same window state.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Services;
using SolvaVex.Infrastructure.Common;

namespace DebuggerShared.UI.AddSetterBreakpoints
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class ConditionalBreakpointEditorWindowController :
                   BreakpointEditorWindowControllerBase<BreakpointInfo, ConditionalBreakpointEditorViewModel>
    {
        [ImportingConstructor]
        public ConditionalBreakpointEditorWindowController(BreakpointsManager manager,
                                                           BreakpointOnPropertyHelper helper)
            : base(manager,helper)
        {
           
        }

        /// <summary>
        /// Throws when no window is open, since CurrentlyEditedBreakpoint is null then. Null
        /// additionalData keeps the breakpoint's current data. The call reuses the breakpoint's
        /// Guid and location, and the breakpoint the manager returns becomes the edited one.
        /// </summary>
        public void UpdateCurrentlyEditedBreakpoint(BreakpointInfoAdditionalDataBase additionalData)
        {
            if(CurrentlyEditedBreakpoint == null)
                    throw new InvalidOperationException("There is no currently edited tracepoint");

                BreakpointInfoAdditionalDataBase adddata = additionalData
                                                           ?? CurrentlyEditedBreakpoint.AdditionalData;

                BreakpointInfo newBreakpoint = BreakpointsManager.AddOrUpdateBreakpoint(
                    CurrentlyEditedBreakpoint.Identifier.Guid,
                    CurrentlyEditedBreakpoint.Location, adddata, adddata.UserDefinedCondition);

                SetCurrentlyEditedBreakpoint(newBreakpoint);
       
        }

        /// <summary>
        /// The condition goes to the manager and is also written into the returned info's
        /// additional data. The editor opens on info.Clone(). isNewlyCreated defaults to true, so
        /// cancelling deletes the breakpoint.
        /// </summary>
        public void AddConditionalBreakpoint(string file, int line, int column, string condition, bool isNewlyCreated = true)
        {
            FileBreakpointLocation location = new FileBreakpointLocation(file, line, column);
            ConditionalBreakpointAdditionalData additionalData = new ConditionalBreakpointAdditionalData();
            BreakpointInfo info = BreakpointsManager.AddOrUpdateBreakpoint(Guid.NewGuid(), location, additionalData, condition);
            info.AdditionalData.UserDefinedCondition = condition;
            OpenEditor(info.Clone(), isNewlyCreated);
        }

        protected override SolvaVexModelessWindow CreateEditorWindow(BreakpointInfo info)
        {
            return CreateWindow<BreakpointEditorWindow>();
        }

        /// <summary>
        /// Joins the non-empty parts with " &amp;&amp; ": Condition "a &gt; 1" plus "b" gives "a
        /// &gt; 1 &amp;&amp; b", and an empty Condition gives just "b". An editor window must
        /// exist; nothing happens when its DataContext is another type.
        /// </summary>
        public void AddTextToCurrentlyEditedBreakpoint(string addedText)
        {
            ConditionalBreakpointEditorViewModel model = EditorWindow.DataContext as ConditionalBreakpointEditorViewModel;
            if (model == null) return;

            var operands = new[] { model.Condition, addedText };
            model.Condition = string.Join(" && ", (from op in operands where !string.IsNullOrEmpty(op) select op));
        }

        /// <summary>
        /// True only while the editor is open on a breakpoint whose additional data is
        /// ConditionalBreakpointAdditionalData.
        /// </summary>
        public bool CanAddToCurrentlyEditedBreakpoint()
        {
            var result = false;

            if (CurrentlyEditedBreakpoint == null) return false;

            result = CurrentlyEditedBreakpoint.AdditionalData is ConditionalBreakpointAdditionalData && IsEditorOpen;

            return result;
        }
    }
}
