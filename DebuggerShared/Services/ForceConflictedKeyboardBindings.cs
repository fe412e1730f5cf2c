/*
 * At startup, assigns fixed Shift+Alt shortcuts in the global scope to three commands looked up by
 * numeric id, replacing whatever bindings they had.
 */
using System;
using System.ComponentModel.Composition;
using DebuggerShared.Package;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Services
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ForceConflictedKeyboardBindings : IStartable
    {
        public void Start()
        {
            try
            {
                var scopeGlobal = SolvaVexCommands.GetLocalizedGlobalScope();
                // Bindings takes the "scope::keys" form, and Visual Studio expects the scope name
                // in its UI language, hence the localized global scope name.
                SolvaVexCommands.GetSolvaVexCommandById(1027).Bindings =
                    $"{scopeGlobal}::Shift+Alt+3";
                SolvaVexCommands.GetSolvaVexCommandById(1028).Bindings =
                    $"{scopeGlobal}::Shift+Alt+4";
                SolvaVexCommands.GetSolvaVexCommandById(530).Bindings =
                    $"{scopeGlobal}::Shift+Alt+D";
            }
            catch (Exception ex)
            {
                // Any failure is logged and not rethrown, so startup continues, possibly with only
                // some bindings set.
                Logger.SolvaVex.Error($"An error occurred while setting keyboard bindings:\r\n{ex}", ex);
            }
        }

        public bool CanWaitForIdle => true;
    }
}
