/*
 * Event data naming a document and the set of its lines whose margin items changed.
 */
using System;
using DebuggerShared.Misc;

namespace DebuggerShared.ContextActions
{
	public class MarginItemsChangedEventArgs : EventArgs
	{
		public MarginItemsChangedEventArgs(string fullPath, NormalizedLineSpanCollection affectedLines)
		{
			FullPath = fullPath;
			AffectedLines = affectedLines;
		}

		public string FullPath { get; private set; }
		/// <summary>
		/// Holds the collection that was passed in, without copying it.
		/// </summary>
		public NormalizedLineSpanCollection AffectedLines { get; private set; }
	}
}
