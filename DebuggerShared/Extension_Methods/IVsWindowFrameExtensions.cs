/*
 * Extensions on IVsWindowFrame that move or resize a frame and read its frame mode and caption.
 * Move and Resize each call SetFramePos with a single flag, pass -1 and an empty GUID for the
 * arguments that flag doesn't use, and throw on a null frame. GetFrameCaption logs and returns
 * null on any exception, while GetFrameMode unboxes the property without checking the HRESULT.
 */
using System;
using JetBrains.Annotations;
using Microsoft.VisualStudio.Shell.Interop;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Extension_Methods
{
	using System;

	using Microsoft.VisualStudio.Shell.Interop;

	public static class IVsWindowFrameExtensions
	{
		private const int UNUSED = -1;
		/// <summary>
		/// This field is static and not readonly because SetFramePos takes the GUID by ref.
		/// </summary>
		private static Guid UNUSED_GUID = Guid.Empty;

		public static void Move(
          [NotNull]
         this IVsWindowFrame frame, 
         int x, int y
         )
		{
			if (frame == null)
			{
				throw new ArgumentNullException(nameof(frame));
			}

			// With SFP_fMove only x and y are applied, and the size arguments are placeholders.
			frame.SetFramePos(VSSETFRAMEPOS.SFP_fMove, ref UNUSED_GUID, x, y, UNUSED, UNUSED);
		}

		public static void Resize([NotNull] this IVsWindowFrame frame, int width, int height)
		{
			if (frame == null)
			{
				throw new ArgumentNullException(nameof(frame));
			}

			frame.SetFramePos(VSSETFRAMEPOS.SFP_fSize, ref UNUSED_GUID, UNUSED, UNUSED, width, height);
		}

		public static VSFRAMEMODE GetFrameMode([NotNull] this IVsWindowFrame frame)
		{
			object pvar;
			frame.GetProperty((int)__VSFPROPID.VSFPROPID_FrameMode, out pvar);

			// The cast throws if the property comes back null or of another type.
			return (VSFRAMEMODE)pvar;
		}

		public static string GetFrameCaption([NotNull] this IVsWindowFrame frame)
		{
			try
			{
				// Warning: the caption for [our] tool window frame doesn't work for some reason

			    object pvarcaption;
				frame.GetProperty((int)(__VSFPROPID.VSFPROPID_Caption), out pvarcaption);

                // A non-string caption fails this cast inside the try, so the method logs a
                // warning and returns null.
                return (string) pvarcaption;
            }
			catch (Exception ex)
			{
				Logger.SolvaVex.Warn("GetCaption failed", ex);
				return null;
			}
		}
	}
}
