/*
 * Precognition's verdict on the next step: unknown, safe, or throwing.
 */
namespace DebuggerShared.Hud.Implementation.Precognition.ExceptionPrecognition
{
    public enum ImminentExceptionState
    {
        Unknown,
        Safe,
        ExceptionImminent
    }
}
