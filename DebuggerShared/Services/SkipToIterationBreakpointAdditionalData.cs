/*
 * Carries no values of its own; attaching an instance as a breakpoint's additional data marks that
 * breakpoint by its type alone.
 */
using System.Runtime.Serialization;

namespace DebuggerShared.Services
{
    [DataContract]
    public class SkipToIterationBreakpointAdditionalData : BreakpointInfoAdditionalDataBase
    {
        #region Constructors

        public SkipToIterationBreakpointAdditionalData()
            : base()
        { }

        #endregion
    }
}
