/*
 * Event data that carries a FluentPart before and after a change. Both values are set once in the
 * constructor and then exposed as read-only properties.
 */
using System;
using DebuggerShared.Hud.Implementation.FluentAnalysis;

namespace DebuggerShared.Hud.Implementation.FluentAnalysis
{
    public class FluentPartChangedEventArgs : EventArgs
    {
        private readonly FluentPart _oldValue;
        private readonly FluentPart _newValue;

        public FluentPartChangedEventArgs(FluentPart oldValue, FluentPart newValue)
        {
            _oldValue = oldValue;
            _newValue = newValue;
        }

        public FluentPart OldValue => _oldValue;
        public FluentPart NewValue => _newValue;
    }
}
