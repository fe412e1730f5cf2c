/*
 * Wrappers over IVsTextLayer and IVsTextLineMarker that return values directly. The two layer
 * calls throw ExternalException for any negative HRESULT, with the raw value in the message. The
 * marker span read ignores its result and returns the first slot of the filled array.
 */
using SolvaVex.Infrastructure.Common.Services;
using System.Runtime.InteropServices;
using DebuggerShared.Services;
using Microsoft.VisualStudio.TextManager.Interop;

namespace DebuggerShared.Extension_Methods
{
	public static class IVsTextLayerExtensions
	{
		public static int GetLineCount(this IVsTextLayer layer)
		{
			int lineCount;
			var hr = layer.GetLineCount(out lineCount);
			// A negative HRESULT means failure, and its decimal value goes into the exception
			// message.
			if (hr < 0)
				throw new ExternalException("Failed to execute GetLineCount: " + hr);

			return lineCount;
		}

		public static DebuggerPosition LocalLineIndexToBase(this IVsTextLayer layer, int localLine, int localColumn)
		{
			int baseLine, baseColumn;
			var hr = layer.LocalLineIndexToBase(localLine, localColumn, out baseLine, out baseColumn);
			if (hr < 0)
				throw new ExternalException("Failed to execute LocalLineIndexToBase: " + hr);

			// Wraps the base-buffer line and column returned for the layer-local position.
			return new DebuggerPosition(baseLine, baseColumn);
		}

		public static TextSpan GetTextSpan(this IVsTextLineMarker marker)
		{
			var span = new TextSpan[1];
			marker.GetCurrentSpan(span);
			return span[0];
		}
	}
}
