/*
 * Trace listener that forwards every Write and WriteLine message to the SolvaVex logger at info
 * level, so each partial Write becomes its own entry.
 */
using SolvaVex.Infrastructure.Common.Services;
using System.Diagnostics;

namespace Visualizer2010
{
   
        internal class SolvaVexTraceListener : TraceListener
        {
            public override void Write(string message)
            {
                Logger.SolvaVex.Info(message);
            }

            public override void WriteLine(string message)
            {
                Logger.SolvaVex.Info(message);
            }
        }
}
