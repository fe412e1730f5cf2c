/*
 * Pairs a name with an Action delegate; both are set in the constructor and read-only.
 */
using System;

namespace SolvaVex.Debugger.Probe.Predict
{
    internal class FinalizeAction
    {
        public FinalizeAction(string name, Action action)
        {
            Name = name;
            Action = action;
        }

        public string Name { get;  }
        public Action Action { get; }
    }
}
