using System;
using JetBrains.Annotations;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;

namespace DebuggerShared.Extension_Methods
{
    public static class VsShellUtilitiesEx
    {
        /// <summary>
        /// The text view a document window shows, or null when the frame holds no text view.
        /// </summary>
        [CanBeNull]
        public static IVsTextView SafeGetTextView([CanBeNull] this IVsWindowFrame windowFrame)
        {
            if (windowFrame == null)
            {
                return null;
            }
            try
            {
                return VsShellUtilities.GetTextView(windowFrame);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
