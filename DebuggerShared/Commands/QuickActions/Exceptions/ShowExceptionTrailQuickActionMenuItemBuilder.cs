/*
 * Builds the menu entry for the exception-trail command, with its icon, a fixed header and the
 * diagnostic-logging priority. Availability comes from the injected command's break-mode and
 * cached-exception checks.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.ContextActions.Exceptions;
using DebuggerShared.Commands.Menus;

namespace DebuggerShared.Commands.QuickActions.Exceptions
{
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class ShowExceptionTrailQuickActionMenuItemBuilder : OzCommandMenuItemBuilder<ExceptionContextData>
    {
        [ImportingConstructor]
        public ShowExceptionTrailQuickActionMenuItemBuilder(ShowExceptionTrailQuickActionCommand command) : base(command)
        {
        }

        #region Overrides of OzCommandMenuItemBuilder<ExceptionContextData>

        protected override string GetIcon(ExceptionContextData context)
        {
            return "ExceptionTrail";
        }

        protected override RichText GetHeader(ExceptionContextData context)
        {
            // The header does not depend on the exception in context.
            return new RichText(new RichTextFragment("View e_xception details"));
        }

        /// <summary>
        /// Shares its priority with the tracepoint entries, so diagnostic actions sort together.
        /// </summary>
        protected override MenuItemPriority GetPriority(ExceptionContextData context)
        {
            return MenuItemPriority.Diag_logging;
        }
        #endregion
    }
}
