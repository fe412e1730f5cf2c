/*
 * Event payload that carries the caret context data built when a new caret context is raised.
 */
using System;

namespace DebuggerShared.ContextActions
{
    public class CaretContextChangedEventArgs: EventArgs
    {
        public CaretContextChangedEventArgs(CaretContextData context)
        {
            Context = context;
        }

        public CaretContextData Context { get; private set; }
    }
}
