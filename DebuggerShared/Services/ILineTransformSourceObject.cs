/*
 * A height value plus an animation percent that others set, announced through a change event.
 */
using System;

namespace DebuggerShared.Services
{
    public interface ILineTransformSourceObject
    {
        double TransformationHeight { get; }
        double TransformationAnimationPercent { set; }
        event EventHandler OnTransformationValueChanged;
    }
}
