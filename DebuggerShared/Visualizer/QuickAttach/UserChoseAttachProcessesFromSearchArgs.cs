/*
 * Event arguments that carry the processes a user picked from a search, so a handler can attach to
 * them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace DebuggerShared.Visualizer.QuickAttach
{
    public class UserChoseAttachProcessesFromSearchArgs : EventArgs
    {
        public List<Process> Processes { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="UserChoseAttachProcessesFromSearchArgs"/> class.
        /// </summary>
        /// <param name="processesNames">The processes names.</param>
        public UserChoseAttachProcessesFromSearchArgs(List<Process> processesNames)
        {
            // The caller's list reference is stored as is, so later changes to that list show
            // through here.
            Processes = processesNames;
        }
    }
}
