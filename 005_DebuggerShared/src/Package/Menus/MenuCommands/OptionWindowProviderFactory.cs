using System.ComponentModel.Composition;
using DebuggerShared.Services.ErrorNotification;

namespace DebuggerShared.Package.Menus.MenuCommands
{
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class OptionWindowProviderFactory
    {
        private readonly IOptionWindowProvider _optionWindowProvider;

        [ImportingConstructor]
        public OptionWindowProviderFactory(IOptionWindowProvider optionWindowProvider)
        {
            try
            {
                _optionWindowProvider = optionWindowProvider;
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
