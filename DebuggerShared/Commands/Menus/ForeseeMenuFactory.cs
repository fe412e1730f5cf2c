/*
 * Supplies the watch menu with a single skip-to-iteration item. The builder arrives through the
 * MEF constructor, and because the part is shared, all callers use the same builder.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Foresee;

namespace DebuggerShared.Commands.Menus
{
    using System;
    using DebuggerShared.Services;
    using DebuggerShared.Services.ErrorNotification;
    using DebuggerShared.Visualizer.Factory;

    [Export(typeof(ForeseeMenuFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ForeseeMenuFactory : MenuFactory<WatchContextData>
    {
        readonly SkipToIterationMenuItemBuilder _skipToIteration;

        [ImportingConstructor]
        public ForeseeMenuFactory(SkipToIterationMenuItemBuilder skipToIteration)
        {
            // An exception while storing the builder is only logged, without the error UI, and the
            // field stays unset.
            try
            {
                _skipToIteration = skipToIteration;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        public IEnumerable<MenuItemViewModel> GetMenuItems(WatchContextData context)
        {
            // Build runs only when the sequence is enumerated, once per enumeration.
            yield return _skipToIteration.Build(context);

        }
    }
}
