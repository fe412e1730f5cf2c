/*
 * States what a breakpoint targets: any instance, one object by Object Id, or how it was created. Unknown is 0, so a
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
        SpecificInstance,

        /// <summary>
        /// Breakpoint was created at design time
        /// </summary>
        DesignTime,

        /// <summary>
        /// Tracepoint was created on a property's setter, from its declaration
        /// </summary>
        OnProperty
    }
}
