/*
 * Nine command bindings, lettered A to I, one per process line. Their values run from 0 to 8 in
 * letter order.
 */
namespace DebuggerShared.Visualizer.QuickAttach
{
    public enum WindowCommandBindingName
    {
        BindingToALineProcess,
        BindingToBLineProcess,
        BindingToCLineProcess,
        BindingToDLineProcess,
        BindingToELineProcess,
        BindingToFLineProcess,
        BindingToGLineProcess,
        BindingToHLineProcess,
        BindingToILineProcess
    }
}
