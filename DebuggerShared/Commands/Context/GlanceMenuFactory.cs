/*
 * Builds the glance menu from four MEF-imported command builders, with a separator before the
 * settings entry.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;

namespace DebuggerShared.Commands.Context
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class GlanceMenuFactory : MenuFactory<ExpressionTextAndValue>
    {
        [Import]
        public GlanceAllCommandBuilder GlanceAllCommandBuilder { get; set; }

        [Import]
        public GlanceExecutableLineCommandBuilder GlanceExecutableLineCommandBuilder { get; set; }

        [Import]
        public HideGlanceCommandBuilder HideGlanceCommandBuilder { get; set; }

        [Import]
        public OpenOptionWindowCommandBuilder OpenOptionWindowCommandBuilder { get; set; }

        /// <summary>
        /// The builders are property imports that MEF sets after construction, so this depends on
        /// composition having finished. Each builder receives the same context, and the entries are
        /// glance all, glance executable line, hide glance, separator, then open options.
        /// </summary>
        public IEnumerable<MenuItemViewModel> GetMenuItems(ExpressionTextAndValue context)
        {
            yield return GlanceAllCommandBuilder.Build(context);
            yield return GlanceExecutableLineCommandBuilder.Build(context);
            yield return HideGlanceCommandBuilder.Build(context);
            yield return MenuItemViewModel.Seperator;
            yield return OpenOptionWindowCommandBuilder.Build(context);
        }
    }
}
