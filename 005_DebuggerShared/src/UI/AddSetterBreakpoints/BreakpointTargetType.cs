/*
 * States whether a breakpoint targets any instance or one object by Object Id. Unknown is 0, so a
 * fresh field starts there.
 */
namespace DebuggerShared.UI.AddSetterBreakpoints
{
    public enum BreakpointTargetType
    {
        /// <summary>
        /// No partner and breakpoint selected (intial state)
        /// </summary>
        Unknown,

        /// <summary>
        /// Breakpoint was created with a Partner 
        /// </summary>
        AnyInstance,

        /// <summary>
        /// Breakpoint was created with an Object Id
        /// </summary>
        SpecificInstance
    }
}
