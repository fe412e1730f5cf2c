/*
 * Redirects Visual Studio commands bound to Alt+Up Arrow or Alt+Down Arrow to the matching
 * SolvaVex Simplify navigation commands. Start rebuilds the subscriptions: it disposes any earlier
 * ones, walks every DTE command, skips SolvaVex's own, and subscribes to commands whose shortcut
 * matches an entry in the override list. The before-execute handler marks the original command
 * handled and runs the SolvaVex command by name, but only when that command is available;
 * otherwise the event is left alone.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Hud.Implementation.Simplify;
using DebuggerShared.Package.Commands;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Services.Events;
using EnvDTE;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Package.Menus.MenuCommands
{
    public class CommandsThief : IStartable
    {
        /// <summary>
        /// Each entry pairs shortcut text with a SolvaVex command id; the text is compared with the
        /// part of a DTE binding string that follows the scope.
        /// </summary>
        private readonly IEnumerable<BindingToOverride> _bindingsToOverride;

        public class BindingToOverride
        {
            public BindingToOverride(string binding, int alternateSolvaVexCommand)
            {
                Binding = binding;
                AlternateSolvaVexCommand = alternateSolvaVexCommand;
            }

            public string Binding { get; }
            public int AlternateSolvaVexCommand { get; }

            public Command GetSolvaVexCommand()
            {
                // The command is looked up at each call, so its availability is read when the
                // shortcut is pressed.
                return Package.SolvaVexCommands.GetSolvaVexCommandById(AlternateSolvaVexCommand);
            }
        }

        /// <summary>
        /// Kept so RefreshSubscriptions can dispose old subscriptions before adding new ones.
        /// </summary>
        private readonly List<CommandEventsSubscription> _subscriptions = new List<CommandEventsSubscription>();

        [ImportingConstructor]
        internal CommandsThief(CompleteExpressionViewModelRepository repository)
        {
            try
            {
                _bindingsToOverride = new List<BindingToOverride>()
                {
                    new BindingToOverride("Alt+Up Arrow", (int)SimplifyArrowsCommandsEnum.cmdidSimplifyAltUp),
                    new BindingToOverride("Alt+Down Arrow", (int)SimplifyArrowsCommandsEnum.cmdidSimplifyAltDown)
                };
            }
            catch (System.Exception exception)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI($"Error in MEF ctor", exception);
            }
        }

        public void Start()
        {
            RefreshSubscriptions();
        }

        private void RefreshSubscriptions()
        {
            // Disposing and clearing first keeps repeated refreshes from stacking duplicate
            // handlers on the same command.
            _subscriptions.ForEach(s => s.Dispose());
            _subscriptions.Clear();
            // ToList takes a snapshot of the DTE command collection before iterating it.
            foreach (Command command in VisualStudioServices.Dte.Commands.Cast<Command>().ToList())
            {
                OverrideCommandIfNecessary(command);
            }
        }

        private void OverrideCommandIfNecessary(Command command)
        {
            // Skipping SolvaVex's own commands keeps the replacement commands from being
            // intercepted themselves.
            if (command.IsSolvaVexCommand()) return;
            object[] bindings = command.Bindings as object[];
            if (bindings == null || bindings.IsEmpty()) return;
            IEnumerable<string> bindingsStrings = bindings.Cast<string>().Select(ExtractShortcut);
            var bindingToOverride = _bindingsToOverride.FirstOrDefault(b => bindingsStrings.Contains(b.Binding));
            if (bindingToOverride != null)
            {
                OverrideCommand(command, bindingToOverride);
            }
        }

        private static string ExtractShortcut(string binding)
        {
            // Splitting on each ':' character turns "Text Editor::Alt+Up Arrow" into "Text
            // Editor", "", "Alt+Up Arrow", so element 2 is the shortcut. A binding with fewer than
            // three pieces yields an empty string, which matches no override.
            string[] split = binding.Split("::".ToCharArray());
            if (split.Length < 3) return string.Empty;
            return split[2];
        }

        private void OverrideCommand(Command command, BindingToOverride overrideBinding)
        {
            var subscription = new CommandEventsSubscription(command);
            subscription.BeforeCommandExecuted += (sender, args) =>
            {
                Command simplifyCommand = overrideBinding.GetSolvaVexCommand();
                // When the replacement is unavailable the event is not marked handled, so the
                // original command runs with its normal behaviour.
                if (simplifyCommand.IsAvailable)
                {
                    args.Handled = true;
                    VisualStudioServices.Dte.ExecuteCommand(simplifyCommand.Name, string.Empty);
                }
            };
            _subscriptions.Add(subscription);
        }

        public bool CanWaitForIdle => true;
    }
}
