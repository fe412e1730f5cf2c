/*
 * Helpers on IVsTextLines that take 1-based lines and columns and convert them to the editor's
 * 0-based calls. The last column of a line is its length plus one, and GetFirstColumnOfLine1Based
 * and GetAllText1Based use it to bound GetLineText reads. The first column is the 1-based index of
 * the first character that is neither a space nor a tab. HRESULTs from the editor calls are not
 * checked.
 */
using SolvaVex.Infrastructure.Common.Services;
using DebuggerShared.Misc;
using DebuggerShared.Services;
using JetBrains.Annotations;
using Microsoft.VisualStudio.TextManager.Interop;

namespace DebuggerShared.Extension_Methods
{
	internal static class IVsTextLinesExtension
	{
		/// <param name="line">one-based</param>
		public static int GetFirstColumnOfLine1Based(this IVsTextLines textLines, int line)
		{
			Guard.Assert(line > 0, "1-based line must be bigger than 0");

			int lastColumn = textLines.GetLastColumnOfLine1Based(line);
			string lineText;
			textLines.GetLineText(line - 1, 0, line - 1, lastColumn - 1, out lineText);
			// For example, for "\t  x = 1;" the first non-blank character is at index 3, so the
			// method returns 4.
			return lineText.FirstIndexWhere((c, i) => c != ' ' && c != '\t') + 1;
		}

		/// <param name="line">one-based</param>
		public static int GetLastColumnOfLine1Based(this IVsTextLines textLines, int line)
		{
			Guard.Assert(line > 0, "1-based line must be bigger than 0");

			int lastColumn;
			textLines.GetLengthOfLine(line - 1, out lastColumn);
			// For example, a line of length 10 gives 11.
			return lastColumn + 1;
		}

		public static int GetLineCount(this IVsTextLines textLines)
		{
			int count;
			textLines.GetLineCount(out count);
			return count;
		}

		public static string GetAllText1Based(this IVsTextLines textLines)
		{
			int lineCount = textLines.GetLineCount();
			string allText;
			textLines.GetLineText(0, 0, lineCount - 1, textLines.GetLastColumnOfLine1Based(lineCount) - 1, out allText);
			return allText;
		}

		public static string GetText(this IVsTextLines textLines, DebuggerPosition startLocation, DebuggerPosition endLocation)
		{
			string text;
			// Both positions are shifted from 1-based to 0-based before the call.
			textLines.GetLineText(startLocation.Line - 1, startLocation.Column - 1, endLocation.Line - 1, endLocation.Column - 1, out text);
			return text;
		}
	}
}
