/*
 * Converts a Roslyn text span to a Visual Studio editor span with the same start and length.
 */
using Microsoft.CodeAnalysis.Text;
using Microsoft.VisualStudio.Text;

namespace DebuggerShared.Roslyn
{
	public static class RoslynTextExtensions
	{
		public static Span ToVsSpan(this TextSpan span)
		{
			return new Span(span.Start, span.Length);
		}
	}
}
