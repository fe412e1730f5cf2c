/*
 * Event data for a removed tracepoint, giving its identifier, Location and ActualLocation.
 */
using System;
using JetBrains.Annotations;

namespace DebuggerShared.Services
{
    public class TracepointDeletedEventArgs : System.EventArgs
    {
        public TracepointDeletedEventArgs([NotNull] BreakpointIdentifier identifier,
                                          [NotNull] BreakpointLocation location, FileLocation actualLocation)
        {
            if (identifier == null)
                throw new ArgumentNullException("identifier");
            // The identifier and location are required; actualLocation is not checked and may be
            // null.
            if (location == null)
                throw new ArgumentNullException("location");

            Identifier = identifier;
            Location = location;
            ActualLocation = actualLocation;
        }


        public BreakpointIdentifier Identifier { get; private set; }

        public BreakpointLocation Location { get; private set; }

        public FileLocation ActualLocation { get; private set; }

        #region Overrides of Object

        public override string ToString()
        {
            // Lists all three values for logging; a null ActualLocation prints as empty.
            return string.Format("Identifier: {0}, Location: {1}, ActualLocation: {2}", Identifier, Location,
                                 ActualLocation);
        }

        #endregion
    }
}
