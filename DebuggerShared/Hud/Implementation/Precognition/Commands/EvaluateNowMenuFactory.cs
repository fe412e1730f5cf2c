/*
 * Builds the context menu for an expression value from four imported item builders. MEF supplies
 * each builder as a shared part, so the menu reuses a single instance of each one from the
 * container.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;

namespace DebuggerShared.Hud.Implementation.Precognition.Commands
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class EvaluateNowMenuFactory : MenuFactory<ExpressionTextAndValue>
    {
        [Import]
        public EvaluateSideEffectOnceMenuItemBuilder EvaluateSideEffectOnce { get; set; }

        [Import]
        public MarkAsPureMenuItemBuilder MarkAsPure { get; set; }

        [Import]
        public UnmarkAsPureMenuItemBuilder UnmarkAsPure { get; set; }

        [Import]
        public EvaluateWithSideEffectsMenuItemBuilder EvaluateWithSideEffects { get; set; }

        public IEnumerable<MenuItemViewModel> GetMenuItems(ExpressionTextAndValue context)
        {
            // Items are produced lazily in this fixed order: evaluate once, mark as pure, evaluate
            // the entire statement, then unmark. Every builder receives the same context.
            yield return EvaluateSideEffectOnce.Build(context);
            yield return MarkAsPure.Build(context);
            yield return EvaluateWithSideEffects.Build(context);
            yield return UnmarkAsPure.Build(context);
        }
    }
}
