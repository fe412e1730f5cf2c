using System;

namespace DebuggerShared.Hud.Implementation.Shortcut
{
    /// <summary>
    /// The features a shortcut belongs to; the shortcuts window shows those of the feature that opened it.
    /// </summary>
    [Flags]
    public enum OpeningReason
    {
        Simplify = 1,
        Glance = 2,
        SolvaVexGeneral = 4
    }
}
