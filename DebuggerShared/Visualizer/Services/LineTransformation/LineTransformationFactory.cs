/*
 * Plugs into the editor through MEF. For each code document view, LineTransformProvider creates a
 * LineTransformSource, and the editor asks that source for a LineTransform for each laid-out line.
 * The source looks in the view's property bag for a LineTransformation. Only the line whose number
 * matches gets space above equal to that object's height; every other line gets no extra space at
 * scale 1.
 */
using System;
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Formatting;
using Microsoft.VisualStudio.Utilities;
using DebuggerShared.Misc;
using DebuggerShared.Services.ErrorNotification;
using JetBrains.Annotations;

namespace DebuggerShared.Visualizer.Services.LineTransformation
{
	#region Provider

	/// <summary>
	/// Our ILineTransformSourceProvider that adds us to the list of providers.
	/// </summary>
	[Export(typeof(ILineTransformSourceProvider))]
	[ContentType("code")]
	[TextViewRole(PredefinedTextViewRoles.Document)]
	internal class LineTransformProvider : ILineTransformSourceProvider
	{
		public ILineTransformSource Create(IWpfTextView textView)
		{
			// Any exception here makes Create return null, so this view gets no transform source.
			try
			{
				return new LineTransformSource(textView);
			}
			catch (Exception)
			{
				// Some other features don't support transformation and fail
				return null;
			}
		}
	}

	#endregion

	#region Tagger

	/// <summary>
	/// The actual provider that can be plugged into our code.
	/// </summary>
	internal class LineTransformSource : ILineTransformSource
	{
		[NotNull]
		private readonly IWpfTextView _textView;

		public LineTransformSource([NotNull] IWpfTextView textView)
		{
			_textView = textView;
		}

		public LineTransform GetLineTransform(ITextViewLine line, double yPosition, ViewRelativePosition placement)
		{
			try
			{
				// Neutral transform: no space above or below, vertical scale 1.
				var lineTransform = new LineTransform(0, 0, 1);

				if (_textView.Properties.ContainsProperty(typeof(LineTransformation)))
				{
					var lineTransformation = (LineTransformation)_textView.Properties.GetProperty(typeof(LineTransformation));
					if (line.Start.GetContainingLine().LineNumber + 1 == lineTransformation.LineNumber)
					{
						var transformationHeight = lineTransformation.GetHeightAboveLine();
						lineTransform = new LineTransform(transformationHeight, 0, 1);
					}
				}

				return lineTransform;
			}
			catch (Exception e)
			{
				// The error is logged without showing UI, and default(LineTransform) is returned.
				// That value has every field zero, unlike the (0, 0, 1) neutral transform built
				// above.
				ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(e.Message, e);
				return default(LineTransform);
			}

		}
	}

	#endregion
}
