/*
 * Pushes one line of an editor view down by a height taken from an ILineTransformSourceObject, and
 * animates the change. StartTransform stores the line and the source, subscribes to the source's
 * value-changed event, and puts this object in the view's property bag under its own type, where
 * LineTransformSource reads it back. Each value change queues ten dispatcher frames that step the
 * animation percent from 0 to 100 and re-lay out the view. ClearTransformation or a fresh
 * StartTransform first removes the registration and the subscription.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;
using DebuggerShared.Misc;
using DebuggerShared.Services;
using JetBrains.Annotations;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;

namespace DebuggerShared.Visualizer.Services.LineTransformation
{
	/// <summary>
	/// Class to track the line transformation.
	/// The instance of this class will be used as ITextView property, for communication with the LineTransformSource for that ITextView.
	/// LineTransformSource instances are created by the Editor through the exported LineTransformProvider.
	/// </summary>
	public class LineTransformation
	{
		/// <summary>
		/// Serializes the queueing of animation frames in the value-changed handler.
		/// </summary>
		private object transformationLock = new object();

		public int LineNumber { get; private set; }
		private ILineTransformSourceObject _transformationSource;
		private IWpfTextView               _textView;
		/// <summary>
		/// Set while a frame forces a layout, so that handler calls and nested triggers are
		/// skipped. Each frame resets it in its finally block.
		/// </summary>
		private bool                       isTransforming;
		private static readonly Type _thisType = typeof(LineTransformation);
		/// <summary>
		/// Running total of lines scrolled by AdjustScrollPositionByTransformHeight;
		/// PrepareForStart resets it to 0.
		/// </summary>
		private int _totalTransformationRelatedScrolling = 0;

		/// <summary>
		/// Reads the current height from the source stored by StartTransform. Before that call the
		/// source is null and this throws NullReferenceException.
		/// </summary>
		public double GetHeightAboveLine()
		{
			return _transformationSource.TransformationHeight;
		}

		public void StartTransform([NotNull] IWpfTextView textView, int line, [NotNull] ILineTransformSourceObject transformationSource)
		{
			PrepareForStart();

			LineNumber = line;
			_transformationSource = transformationSource;
			_transformationSource.OnTransformationValueChanged += TransformationSourceOnTransformationValueChanged;
			_textView = textView;

			// Fails if another LineTransformation is already registered on this view.
			// PrepareForStart only removes the entry from the view this object held before.
			Guard.Assert(!_textView.Properties.ContainsProperty(_thisType), "StopTransform must be called before calling StartTransform");
			_textView.Properties.AddProperty(_thisType, this);

		}

		/// <summary>
		/// Unregisters and unsubscribes, then re-lays out the view. The transform source then no
		/// longer finds this object, and the line returns to normal height.
		/// </summary>
		public void ClearTransformation()
		{
			PrepareForStart();
			if (_textView != null)
			{
				TriggerLineTransform();
			}
		}

		private void PrepareForStart()
		{
			if (_textView != null && _textView.Properties.ContainsProperty(_thisType))
			{
				_textView.Properties.RemoveProperty(_thisType);
			}

			if (_transformationSource != null)
			{
				_transformationSource.OnTransformationValueChanged -= TransformationSourceOnTransformationValueChanged;
			}

			_totalTransformationRelatedScrolling = 0;
		}

		private void TransformationSourceOnTransformationValueChanged(object sender, EventArgs e)
		{
			// Skips the call while a frame is being applied or the view is mid-layout, because
			// each frame forces a new layout.
			if (!isTransforming && !_textView.InLayout)
			{
				lock(transformationLock)
				{
					// Rounding to one decimal lets the step 9 × 11.11… ≈ 99.99999 count as 100.
					// Ten frames are therefore queued, at about 0, 11.1, …, 100 percent.
					for (double percent = 0; Math.Round(percent, 1) <= 100; percent += 11.11111111111111)
					{
						// Copies the shared loop variable so that each queued lambda captures its
						// own percent.
						var framePercentLocal = percent;
						Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Input, (Action)(() => TriggerLineTransformByPercent(framePercentLocal)));
					}
				}
			}
		}

		private void TriggerLineTransformByPercent(double percent)
		{
			try
			{
				_transformationSource.TransformationAnimationPercent = percent;
				if (!isTransforming)
				{
					isTransforming = true;
					TriggerLineTransform();
				}
			}
			finally
			{
				isTransforming = false;
			}
		}

		private void AdjustScrollPositionByTransformHeight()
		{
			// Example: a height of 45 with LineHeight 15 gives 3. With a total of 0, the view
			// scrolls down 3 and the total becomes -3. A later height of 60 gives 4 + (-3) = 1, so
			// the view scrolls down one more line and the total becomes -4.
			var extraScrollLines = (int)Math.Round(GetHeightAboveLine() / _textView.LineHeight); // The number of lines which take space because of this transformation
			extraScrollLines -= -_totalTransformationRelatedScrolling; // Only change the transformation wasn't affected by other changes
			_totalTransformationRelatedScrolling -= extraScrollLines;
			var scrollDirection = extraScrollLines > 0 ? ScrollDirection.Down : ScrollDirection.Up;
			_textView.ViewScroller.ScrollViewportVerticallyByLines(scrollDirection, Math.Abs(extraScrollLines));
		}

		private void TriggerLineTransform()
		{
			// Falls back to the start of the snapshot when the view has no laid-out lines yet.
			// Showing that line at the top with offset 0 makes the editor lay the lines out again
			// and ask GetLineTransform for each one.
			var firstLinePoint = _textView.TextViewLines == null ? new SnapshotPoint(_textView.TextSnapshot, 0) : _textView.TextViewLines.FirstVisibleLine.Start;
			_textView.DisplayTextLineContainingBufferPosition(firstLinePoint, 0, ViewRelativePosition.Top);
		}
	}
}
