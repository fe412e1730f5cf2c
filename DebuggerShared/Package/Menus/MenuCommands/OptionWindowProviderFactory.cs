/*
 * From all exported option window providers, picks the one whose LiteVersion metadata matches
 * whether the lite version is running, and hands out that single instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;

namespace DebuggerShared.Package.Menus.MenuCommands
{
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class OptionWindowProviderFactory
    {
        private readonly IOptionWindowProvider _optionWindowProvider;

        [ImportingConstructor]
        public OptionWindowProviderFactory([ImportMany] IEnumerable<Lazy<IOptionWindowProvider, IFeatureMetaData>> optionWindowProviders)
        {
            try
            {
                // Only the matching Lazy has its Value read, so only that provider is created.
                // First throws when nothing matches; the exception is logged and the field is left
                // null.
                _optionWindowProvider = optionWindowProviders.First(p => p.Metadata.LiteVersion == FeatureToggle.IsRunningLiteVersion).Value;
            }
            catch (System.Exception exception)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI($"Error in MEF ctor", exception);
            }
        }

        public IOptionWindowProvider GetOptionWindowProvider()
        {
            return _optionWindowProvider;
        }
    }
}
