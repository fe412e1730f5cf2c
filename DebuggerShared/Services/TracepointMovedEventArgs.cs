/*
 * Event data naming a tracepoint, the location it was set at and the file location it resolved to.
 * The constructor rejects each null argument, and the setters are private, so all three properties
 * are set once and never null.
 */
using System;
using JetBrains.Annotations;
using Microsoft.CodeAnalysis;

namespace DebuggerShared.Services
{
	public class TracepointMovedEventArgs : System.EventArgs
	{
		public TracepointMovedEventArgs([NotNull] BreakpointIdentifier identifier, [NotNull] BreakpointLocation location, [NotNull] FileLocation actuaLocation)
		{
			if (identifier == null)
			{
				throw new ArgumentNullException(nameof(identifier));
			}
			if (location == null)
			{
				throw new ArgumentNullException(nameof(location));
			}

			if (actuaLocation == null)
			{
				throw new ArgumentNullException(nameof(actuaLocation));
			}

			Identifier = identifier;
			Location = location;
			ActualLocation = actuaLocation;
		}
		public BreakpointIdentifier Identifier { get; private set; }
		public BreakpointLocation Location { get; private set; }

		public FileLocation ActualLocation { get; private set; }

		/// <summary>
		/// Lists all three properties with labels, each through its own ToString.
		/// </summary>
		public override string ToString()
		{
			return $"Identifier: {Identifier}, Location: {Location}, ActualLocation: {ActualLocation}";
		}
	}
}
