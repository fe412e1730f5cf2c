/*
 * Holds one process-wide JoinableTaskFactory that can be assigned once; a second SetTaskFactory
 * call throws, and reads before assignment see null.
 */
using Microsoft.VisualStudio.Threading;

namespace SolvaVex.Infrastructure.Common
{
    public static class AsyncHelper
    {
        public static JoinableTaskFactory JoinableTaskFactory { get; private set; }

        public static void SetTaskFactory(JoinableTaskFactory taskFactory)
        {
            if (JoinableTaskFactory != null)
                throw new System.InvalidOperationException("Task factory already set.");
            JoinableTaskFactory = taskFactory;
        }
    }
}
