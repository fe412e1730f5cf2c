/*
 * Generic event data carrying one value, set once by the constructor.
 */
namespace DebuggerShared.Services.EventArgs
{
    public class EventArgs<TArgument> : System.EventArgs
    {
        public TArgument Argument { get; private set; }

        public EventArgs(TArgument argument)
        {
            Argument = argument;
        }
    }
}
