/*
 * Concrete breakpoint record that can be copied and that exposes the user condition stored in
 * setter or tracepoint additional data.
 */
using DebuggerShared.UI;
using JetBrains.Annotations;

namespace DebuggerShared.Services
{
    public class BreakpointInfo : BreakpointInfoBase
    {
        public BreakpointInfo([NotNull] BreakpointIdentifier identifier)
            : base(identifier)
        {
        }

        /// <summary>
        /// Shallow copy: the new record shares the identifier, both locations and the same
        /// AdditionalData instance, so editing the clone's condition also changes the original's.
        /// </summary>
        public BreakpointInfo Clone()
        {
            return new BreakpointInfo(Identifier)
            {
                Location = Location,
                ActualLocation = ActualLocation,
                AdditionalData = AdditionalData,
                Enabled = Enabled
            };
        }

        public string RawCondition
        {
            get
            {
                // TracepointAdditionalData derives from SetterBreakpointAdditionalData, so
                // tracepoints pass this test too; any other data, or none, reads as null.
                var setterBreakpointAdditionalData = AdditionalData as SetterBreakpointAdditionalData;
                return setterBreakpointAdditionalData != null
                    ? setterBreakpointAdditionalData.UserDefinedCondition
                    : (string)null;
            }

            set
            {
                var setterBreakpointAdditionalData = AdditionalData as SetterBreakpointAdditionalData;
                if (setterBreakpointAdditionalData == null)
                {
                    throw new System.InvalidOperationException("Unable to set the value of the raw condition in the setter breakpoint additional data!");    
                }
                setterBreakpointAdditionalData.UserDefinedCondition = value;
            }
        }
    }
}
