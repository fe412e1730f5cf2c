/*
 * Looks up this package's commands in the DTE command table and formats their key bindings for
 * display. Commands are found by the shared command-set GUID plus a numeric ID, and the list is
 * cached on first use. GetLocalizedGlobalScope works out the name the current IDE language gives
 * to the global binding scope. It does this by sampling the scopes of a few built-in commands and
 * taking the most common one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DebuggerShared.Package;
using DebuggerShared.Services;
using DebuggerShared.Services.ToolWindows;
using EnvDTE;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Package
{
    internal static class SolvaVexCommands
    {
        /// <summary>
        /// Filled once by GetSolvaVexCommandById and never refreshed, so commands added to the DTE
        /// after the first lookup are not found.
        /// </summary>
        private static IEnumerable<Command> _elvirioCommands;

        public static Command GetSolvaVexCommandById(int elvirioCommandId)
        {
            if (_elvirioCommands == null)
            {
                _elvirioCommands =
                    VisualStudioServices.Dte.Commands.Cast<Command>()
                                        .Where(command => new Guid(command.Guid) == GuidList.guidVisualizerCmdSet)
                                        .ToList();
            }
            // First throws InvalidOperationException when no cached command has this ID.
            return _elvirioCommands.First(command => command.ID == elvirioCommandId);
        }

        public static bool IsSolvaVexCommand(this Command command)
        {
            return new Guid(command.Guid) == GuidList.guidVisualizerCmdSet;
        }


        /// <summary>
        /// Only the first binding is used. A binding such as "Global::Ctrl+Shift+G" yields
        /// "Ctrl+Shift+G", or "(Ctrl+Shift+G)" with surroundWithBrackets. A command with no
        /// bindings yields an empty string, or "()" when brackets are requested.
        /// </summary>
        public static string GetPrettyBindings(int elvirioCommandId, bool surroundWithBrackets = false)
        {
            object[] originalBindings = (object[])GetSolvaVexCommandById(elvirioCommandId).Bindings;
            string prettyBindings;
            if (originalBindings.Length == 0)
            {
                prettyBindings = "";
            }
            else
            {
                string keyboardBinding = (string)originalBindings[0];
                // The match is not anchored, so "Text Editor::Ctrl+K" still matches starting at
                // "Editor" and yields "Ctrl+K". A string without "::" is returned unchanged and a
                // warning is logged.
                Regex regex = new Regex(@"\w+::(.+)");
                Match match = regex.Match(keyboardBinding);
                if (match.Success)
                {
                    prettyBindings = match.Groups[1].Value;
                }
                else
                {
                    prettyBindings = keyboardBinding;
                    Logger.SolvaVex.WarnFormat("Failed to get only the keyboard binding out of a binding string '{0}' using following regex: {1}", keyboardBinding, regex);
                }
            }
            if (surroundWithBrackets)
            {
                prettyBindings = string.Format("({0})", prettyBindings);
            }
            return prettyBindings;
        }

        public static string GetLocalizedGlobalScope()
        {
            // Commands without a binding produce a null scope, which GroupBy counts as a group of
            // its own. Example: scopes Global, Global, Global, Text Editor and null give Global.
            // On a tie the group seen first wins, because OrderByDescending keeps equal keys in
            // their original order.
            string localizedScope =
                new[]
                {
                    "File.NewFile", 
                    "File.OpenFile", 
                    "Debug.Start",
                    "Debug.StepOver",
                    "Debug.ToggleBreakpoint",
                }
                    // Get their scope for ID
                    .Select(command => GetCommandScope(command))
                    // Cluster by scope
                    .GroupBy(scope => scope)
                    // Take the one with the most dominant scope
                    .OrderByDescending(scopeGroup => scopeGroup.Count())
                    // Return its scope
                    .Select(scopeGroup => scopeGroup.Key)
                    .FirstOrDefault();
            Logger.SolvaVex.DebugFormat("Localized scope: {0}", localizedScope);

            return localizedScope;
        }

        private static string GetCommandScope(string commandName)
        {
            string scope = null;

            try
            {
                Command command = VisualStudioServices.Dte.Commands.Item(commandName);
                if (command != null)
                {
                    object[] bindings = (object[])command.Bindings;
                    if (bindings.Length > 0)
                    {
                        string binding = (string)bindings[0];
                        // A binding without "::" makes IndexOf return -1 and Substring throw; the
                        // catch below logs it and the method returns null.
                        scope = binding.Substring(0, binding.IndexOf("::"));
                        Logger.SolvaVex.DebugFormat("Found scope '{0}' for command: {1}", scope, commandName);

                    }
                    else
                    {
                        Logger.SolvaVex.DebugFormat("Command is missing keyboard bindings: {0}", commandName);
                    }
                }
                else
                {
                    Logger.SolvaVex.WarnFormat("Command not found: {0}", commandName);
                }
            }
            catch (Exception e)
            {
                Logger.SolvaVex.ErrorFormat("Failed getting the keyboard scope for command: {0}. Exception: {1}", commandName, e);
            }

            return scope;
        }
    }
}
