namespace Ilrun
{
    /// <summary>
    /// A set of utility methods for operating on slots.  Uses projections to 
    /// the actual implementing class, however, so these calls are NOT polymorphic!
    /// </summary>
    internal static class SlotUtility
    {
        /// <summary>
        /// Returns the hash code of the slot as if it wasn't overridden
        /// </summary>
        internal static int GetDefaultHashCode(Slot slot)
        {
            return (slot as DefaultSlot).GetDefaultHashCode();
        }

    }
}
