/*
 * String constants shared by the predict probes: action names label entries on the builder's
 * unwind stack, and jump kinds name statements passed to LogJump.
 */
namespace SolvaVex.Debugger.Probe.Predict
{
    class PredictProbeConsts
    {
        /// <summary>
        /// Stored at index 0 of PredictValuesStore, so operations logged with value index 0 point
        /// at it.
        /// </summary>
        internal const string NotDisplay = "not display";

        internal class ActionNames
        {
            internal const string Loop = "Loop";
            internal const string InsideLoop = "InsideLoop";
            internal const string Case = "case";
            internal const string Try = "try";
            internal const string Method = "Method";
            internal const string RootMethod = "RootMethod";
        }

        internal class LoopKinds
        {
            internal const string For = "for";
            internal const string While = "while";
        }

        internal class JumpsKind
        {
            internal const string Throw = "throw";
            internal const string Return = "return";
            internal const string Break = "break";
            internal const string Continue = "continue";
        }
    }
}
