/*
 * Keeps the methods the user marked as pure in the UserMarkedPureMethods list of ElviRioSettings,
 * each identified by its symbol's documentation comment ID. Add and Remove save the settings at
 * once; Start does nothing.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Services.ErrorNotification;
using Microsoft.CodeAnalysis;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Hud.Implementation.Precognition
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class UserMarkedPureMethodRepository : IMethodRepository, IStartable
    {
        /// <summary>
        /// Lookup is by documentation comment ID, so a symbol matches whenever its ID string equals
        /// one saved earlier.
        /// </summary>
        public bool Contains(ISymbol s) {
            return ElviRioSettings.Default.UserMarkedPureMethods.Contains(s.GetDocumentationCommentId());
        }

        public void Start()
        {

        }

        public bool CanWaitForIdle
        {
            get { return true; }
        }

        public void Add(ISymbol s)
        {
            ElviRioSettings.Default.UserMarkedPureMethods.Add(s.GetDocumentationCommentId());
            ElviRioSettings.Default.Save();
        }

        public void Remove(ISymbol s)
        {
            ElviRioSettings.Default.UserMarkedPureMethods.Remove(s.GetDocumentationCommentId());
            ElviRioSettings.Default.Save();
        }
    }
}
