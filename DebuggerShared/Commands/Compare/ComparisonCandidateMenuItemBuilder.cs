/*
 * Builds the context menu entry for one comparison candidate and wires it to the shared
 * ComparisonCommand through the base builder. The icon and the header both depend on whether the
 * candidate is a saved value. Saved values get the save-value icon and a "Compare With Saved
 * Value" header. Every other candidate type gets the compare icon and a plain "Compare With"
 * header. In both cases the candidate's name is filled into the {0} placeholder.
 */
using DebuggerShared.Visualizer.ContextActions;

namespace DebuggerShared.Commands.Compare
{
    using System.ComponentModel.Composition;
    using Menus;
    using Visualizer.ContextMenuProvider.Factory;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class ComparisonCandidateMenuItemBuilder : OzCommandMenuItemBuilder<ComparisonContextData>
    {
        [ImportingConstructor]
        public ComparisonCandidateMenuItemBuilder(ComparisonCommand command) : base(command)
        {
        }

        protected override string GetIcon(ComparisonContextData context)
        {
            switch (context.Candidate.ComparisonCandidateType)
            {
                case ComparisonCandidateType.SavedValue:
                    return "WatchMenu_SaveValue";
                default:
                    return "QuickActions_CompareWithLeftSide";
            }
        }

        protected override RichText GetHeader(ComparisonContextData context)
        {
            var header = context.Candidate.ComparisonCandidateType == ComparisonCandidateType.SavedValue
                ? "Compare With Saved Value: {0}"
                : "Compare With: {0}";
            return MakeHeader(header, false, context.Candidate.Name);
        }
    }
}
