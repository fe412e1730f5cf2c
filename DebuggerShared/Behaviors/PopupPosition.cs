/*
 * Selects which of PopUpPlacementBehavior's two placement routines positions the popup; only Under
 * is tested for.
 */
namespace DebuggerShared.Behaviors
{
    public enum PopupPosition
    {
        ToTheLeft,
        Under
    }
}
