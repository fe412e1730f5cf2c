/*
 * Keeps floating WPF adornments for one text view, each tied to a tracking span, and places them
 * on a viewport-relative adornment layer. Visualize stores entries and positions them, every
 * layout change of the view repositions all of them, and Clear, ClearAll or the view's closing
 * remove them and run their removal callbacks. Positioning runs in two passes: the first computes
 * top and left from the anchor line and positioning mode, and the second moves MoveUp entries
 * clear of the adornments held by every manager registered with the shared
 * OverlappingAdornmentsManager. OnAdornmentUpdated lets that shared manager reposition every
 * manager when any one of them changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Hud.InterLine;
using DebuggerShared.Roslyn;
using DebuggerShared.Services.ErrorNotification;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Formatting;
using System.Windows.Interactivity;

namespace DebuggerShared.Hud.Floating
{
    internal class FloatingAdornmentManager : ITextViewVisualization<FloatingAdornmentTag>
    {
        #region Fields

        private readonly IWpfTextView _textView;
        private readonly IAdornmentLayer _adornmentLayer;
        private readonly OverlappingAdornmentsManager _overlappingAdornmentsManager;
        /// <summary>
        /// Keyed by tracking spans so entries follow the text through edits;
        /// OverlappingAdornmentsManager reads it through Adornments when collisions are checked.
        /// </summary>
        private readonly Dictionary<ITrackingSpan, FloatingAdornmentEntry> _adornments;

        #endregion Fields

        #region Events

        /// <summary>
        /// Starts with an empty handler so raising it never needs a null check; the manager factory
        /// subscribes the shared overlap manager's UpdateAllAdornment here.
        /// </summary>
        public event EventHandler OnAdornmentUpdated = (a, b) => { };

        #endregion Events

        #region Constructors

        public FloatingAdornmentManager(IWpfTextView textView, IAdornmentLayer adornmentLayer,
            OverlappingAdornmentsManager overlappingAdornmentsManager)
        {
            _textView = textView;
            _adornmentLayer = adornmentLayer;
            _overlappingAdornmentsManager = overlappingAdornmentsManager;
            _adornments = new Dictionary<ITrackingSpan, FloatingAdornmentEntry>();
            // Both handlers are removed again in OnTextViewClosed, so the view stops calling a
            // manager whose adornments are gone.
            _textView.Closed += OnTextViewClosed;
            _textView.LayoutChanged += OnLayoutChanged;
        }

        #endregion Constructors

        #region Properties

        public Dictionary<ITrackingSpan, FloatingAdornmentEntry> Adornments
        {
            get { return _adornments; }
        }

        #endregion Properties

        #region Public methods

        public void ClearAll()
        {
            // Copies the keys first, since RemoveAdorments deletes from the dictionary while it
            // walks the list.
            RemoveAdorments(_adornments.Keys.ToList());
        }

        public void Clear(IEnumerable<VisualizationTarget> targets)
        {
            var vsspans = targets.Select(t => t.TextSpan.ToVsSpan());
            // Maps each stored span onto the current snapshot and removes it if it intersects any
            // target's span; ToList fixes the set before the dictionary changes.
            var toRemove = _adornments.Keys.Where(ts => vsspans.Any(ts.GetSpan(_textView.TextSnapshot).IntersectsWith)).ToList();
            RemoveAdorments(toRemove);
        }

        public void Visualize(IEnumerable<KeyValuePair<VisualizationTarget, FloatingAdornmentTag>> targets)
        {
            foreach (var target in targets)
            {
                // EdgeInclusive tracking lets text typed at either edge of the target grow the
                // span, so the anchor keeps following it.
                var span = _textView.TextSnapshot.CreateTrackingSpan(target.Key.TextSpan.ToVsSpan(), SpanTrackingMode.EdgeInclusive);
                // Stores the entry in the dictionary and keeps a reference to it. The tag's Offset
                // fills the entry's horizontal offset and the tag's HorizontalOffset fills its
                // vertical offset, as the constructor's parameter order dictates.
                FloatingAdornmentEntry newGuy = 
                    _adornments[span] = new FloatingAdornmentEntry(
                        target.Value.Offset, 
                        target.Value.HorizontalOffset,
                        new AdornmentWrapper(target.Value.Element),
                        target.Value.FloatingPositioning, 
                        target.Value.RemovalCallback,
                        target.Value.ColisionBehavior) 
                    { 
                        DoNotReposition = target.Value.DoNotReposition, 
                        AllowMouseDragRepositioning = target.Value.AllowMouseDragRepositioning,
                        AnchorTarget = target.Value.AnchorTarget
                    };

                if(newGuy.AllowMouseDragRepositioning)
                {
                    // Attaches the drag behavior to the wrapper; together with DoNotReposition
                    // this keeps a dragged X, since PositionAdornments sets Left on such an entry
                    // only before its first placement.
                    Interaction.GetBehaviors(newGuy.AdornmentWrapper).Add(new LegacyMouseDragElementBehavior());                    
                }
                // Any later size change of the adornment raises the update event, so the shared
                // overlap manager can reposition all managers for the new size.
                newGuy.AdornmentWrapper.SizeChanged += (sender, args) => OnAdornmentUpdated.Raise(new object());
            }

            // Positions every entry, not just the new ones, before announcing the change.
            PositionAdornments();
            
            OnAdornmentUpdated.Raise(this);
        }
        #endregion Public methods

        #region Private methods

        private void OnTextViewClosed(object sender, EventArgs e)
        {
            // Unsubscribes before clearing so nothing reaches this manager after the view is gone;
            // a failure while clearing is logged without showing UI.
            _textView.Closed -= OnTextViewClosed;
            _textView.LayoutChanged -= OnLayoutChanged;
            try { ClearAll(); } catch (Exception exc)
            {                
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Failure in FloatingAdornmentManager.OnTextViewClosed", exc);
            }
        }

        private void OnLayoutChanged(object sender, TextViewLayoutChangedEventArgs e)
        {
            try
            {
                // Runs on every layout change, such as scrolling, because viewport-relative
                // adornments do not move with the text by themselves.
                PositionAdornments();
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Failure in FloatingAdornmentManager.OnLayoutChanged", ex);
            }
        }

        private void RemoveAdorments(IEnumerable<ITrackingSpan> toRemove)
        {
            foreach (var t in toRemove)
            {
                // Every key passed in is taken from this dictionary by ClearAll or Clear, so the
                // lookup finds it.
                var entry = _adornments[t];
                RemoveAdornmentFromLayer(entry);
                // The child is read before the wrapper is cleared, so the removal callback
                // receives the element the wrapper held.
                var child = entry.AdornmentWrapper.Child;
                entry.AdornmentWrapper.Clear();
                if (entry.RemovalCallback != null)
                    entry.RemovalCallback(child);

                _adornments.Remove(t);
            }
        }
        private void AddAdornmentToLayer(FloatingAdornmentEntry entry)
        {
            // The flag keeps an entry from being added twice when it is positioned again on each
            // layout change.
            if (entry.IsAddedToAdornmentLayer) return;
            // ViewportRelative placement puts the wrapper at its Canvas Left and Top inside the
            // viewport rather than beside a text span.
            _adornmentLayer.AddAdornment(AdornmentPositioningBehavior.ViewportRelative, null, null, entry.AdornmentWrapper, null);
            entry.IsAddedToAdornmentLayer = true;
        }

        private void RemoveAdornmentFromLayer(FloatingAdornmentEntry entry)
        {
            if (entry.IsAddedToAdornmentLayer)
            {
                _adornmentLayer.RemoveAdornment(entry.AdornmentWrapper);
                entry.IsAddedToAdornmentLayer = false;
            }
        }

        public void PositionAdornments()
        {
            // TextViewLines is null until the view has been laid out, and nothing can be placed
            // before then.
            if(_textView.TextViewLines == null)
                return;
            // Collision handling waits until after the first pass, so each entry of this manager
            // already has its new coordinates when others are compared against it.
            var collisiosCandidate = new List<KeyValuePair<ITrackingSpan, FloatingAdornmentEntry>>();
            foreach (var kvp in _adornments)
            {
                Point? adornmentPosition = CalculateAdornmentPosition(kvp);
                // A null position means the anchor line is off screen; CalculateAdornmentPosition
                // has already hidden the wrapper, and it is neither moved nor added to the layer.
                if (adornmentPosition == null) continue;
                kvp.Value.AdornmentWrapper.Visibility = Visibility.Visible;
                Canvas.SetTop(kvp.Value.AdornmentWrapper, adornmentPosition.Value.Y);
                // Left is rewritten unless the entry is draggable and already placed, so an entry
                // moved by the mouse keeps its X while its Y still follows the line.
                if(!kvp.Value.DoNotReposition || !kvp.Value.HasBeenPositioned)//Controls that can be dragged with mouse will not be moved
                {
                    Canvas.SetLeft(kvp.Value.AdornmentWrapper, adornmentPosition.Value.X);
                }

                // An entry whose Left is still NaN skips collision handling and is added to the
                // layer at once.
                if (!double.IsNaN(Canvas.GetLeft(kvp.Value.AdornmentWrapper)))
                {
                    collisiosCandidate.Add(kvp);
                }
                else
                {
                    AddAdornmentToLayer(kvp.Value);
                    kvp.Value.HasBeenPositioned = true;
                }
            }

            foreach (var collisiosCandidateKvp in collisiosCandidate)
            {
                Point position = new Point(Canvas.GetLeft(collisiosCandidateKvp.Value.AdornmentWrapper), Canvas.GetTop(collisiosCandidateKvp.Value.AdornmentWrapper));
                // Only MoveUp entries are corrected; DoNothing entries are added at their
                // first-pass position.
                if (collisiosCandidateKvp.Value.ColisionBehavior == ColisionBehavior.MoveUp)
                {
                    position = AugmentPositionBasedOnColisionsIfAny(collisiosCandidateKvp);
                }
                Canvas.SetLeft(collisiosCandidateKvp.Value.AdornmentWrapper, position.X);
                Canvas.SetTop(collisiosCandidateKvp.Value.AdornmentWrapper, position.Y);
                AddAdornmentToLayer(collisiosCandidateKvp.Value);
                collisiosCandidateKvp.Value.HasBeenPositioned = true; 
            }
        }

        private Point AugmentPositionBasedOnColisionsIfAny(KeyValuePair<ITrackingSpan, FloatingAdornmentEntry> currentAdornment)
        {
            // Compares against the wrappers of every manager on this view, this one included,
            // through the shared overlap manager.
            return
                OverlappingCorrector.CorrectPositionWhenOverlapping(
                    _overlappingAdornmentsManager.GetAdornments().Values.Select(v => v.AdornmentWrapper),
                    currentAdornment.Value.AdornmentWrapper);
        }

        private Point? CalculateAdornmentPosition(KeyValuePair<ITrackingSpan, FloatingAdornmentEntry> kvp)
        {
            ITrackingSpan spanOfTarget = kvp.Key;

            // The anchor is the start or the end of the tracked span in the current snapshot, as
            // the entry's AnchorTarget chooses.
            SnapshotPoint adornmentLocation = kvp.Value.AnchorTarget == AnchorTarget.Start
                ? spanOfTarget.GetStartPoint(_textView.TextSnapshot)
                : spanOfTarget.GetEndPoint(_textView.TextSnapshot);

            IWpfTextViewLine textViewLine = _textView.TextViewLines.GetTextViewLineContainingBufferPosition(adornmentLocation);
            FloatingPositioning floatingPositioning = kvp.Value.FloatingPositioning;

            // BottomRight ignores the anchor line and is handled before the null-line check, so
            // such an adornment stays visible when its line scrolls away. The child is measured
            // with unbounded space to get its natural size; with ViewportRight 800,
            // HorizontalOffset 10 and width 100, left is 690.
            if (floatingPositioning == FloatingPositioning.BottomRight)
            {
                FrameworkElement child = kvp.Value.AdornmentWrapper.Child;
                child.Measure(new Size(double.MaxValue, double.MaxValue));
                double left = _textView.ViewportRight - kvp.Value.HorizontalOffset - child.DesiredSize.Width;
                double top = _textView.ViewportBottom - kvp.Value.VerticalOffset - child.DesiredSize.Height;
                return new Point(left, top);
            }

            // The anchor lies outside the formatted lines, so the wrapper stays hidden until a
            // later layout brings the line back.
            if (textViewLine == null)
            {
                kvp.Value.AdornmentWrapper.Visibility = Visibility.Hidden;
                return null;
            }

            double y = CalculateYPosition(kvp, textViewLine, floatingPositioning);
            double x = CalculateXPosition(kvp, textViewLine, floatingPositioning, adornmentLocation);
            return new Point(x, y);
        }

        /// <summary>
        /// Starts at the line's text top plus the vertical offset. RightCentered moves the child up
        /// by half its rendered height, and the two left modes center it in the line: TextHeight 16
        /// and child height 10 add 3.
        /// </summary>
        private static double CalculateYPosition(KeyValuePair<ITrackingSpan, FloatingAdornmentEntry> kvp, IWpfTextViewLine line, FloatingPositioning floatingPositioning)
        {
            double y = line.TextTop + kvp.Value.VerticalOffset;
            if (floatingPositioning == FloatingPositioning.RightCentered)
            {
                y -= 0.5 * kvp.Value.AdornmentWrapper.Child.ActualHeight;
            }

            if (floatingPositioning == FloatingPositioning.LeftOfFirstNonWhitepsaceCharacter ||
                floatingPositioning == FloatingPositioning.UniformLeftTranslation)
            {
                y += (line.TextHeight - kvp.Value.AdornmentWrapper.Child.ActualHeight) / 2;
            }
            return y;
        }

        /// <summary>
        /// Returns the left edge for the line-bound modes. RightCentered centers the child in the
        /// gap between the line end and the viewport's right edge: line end 300, viewport right 900
        /// and width 100 give (300 + 900 - 100) / 2 = 550. Right puts it HorizontalOffset pixels
        /// after the line end.
        /// </summary>
        private double CalculateXPosition(KeyValuePair<ITrackingSpan, FloatingAdornmentEntry> kvp, IWpfTextViewLine line, FloatingPositioning floatingPositioning, SnapshotPoint location)
        {
            double x;

            if (floatingPositioning == FloatingPositioning.RightCentered)
            {
                x = (line.GetCharacterBounds(line.End).Right + _textView.ViewportRight - kvp.Value.AdornmentWrapper.Child.ActualWidth) / 2;
            }
            else if (floatingPositioning == FloatingPositioning.Right)
            {
                x = _textView.TextViewLines.GetCharacterBounds(line.End).Right + kvp.Value.HorizontalOffset;
            }
            else
            {
                var lineSpan = new SnapshotSpan(line.Start, line.End);
                int column;
                // Picks a column for the left modes: for LeftOfFirstNonWhitepsaceCharacter one
                // more than the index of the first non-whitespace character, for Left the anchor's
                // offset within the line, and 0 for any other mode.
                if (floatingPositioning == FloatingPositioning.LeftOfFirstNonWhitepsaceCharacter)
                {
                    column = lineSpan.GetText().FirstIndexWhere((c, _) => !Char.IsWhiteSpace(c)) + 1;
                }
                else if (floatingPositioning == FloatingPositioning.Left)
                {
                    column = location.Position - line.Start;
                }
                else
                {
                    column = 0;
                }

                bool isNotWhitespaceCharacterExists = column != -1;
                if (isNotWhitespaceCharacterExists == false)
                {
                    // If line doesn't contain a non-whitespace characters, floatingPositioning which
                    // is set to FloatingPositioning.LeftOfFirstNonWhitepsaceCharacter should put 
                    // the adornment at the beginning of the line.
                    x = 0;
                }
                else
                {
                    // LeftOfFirstNonWhitepsaceCharacter subtracts the child's width so its right
                    // edge meets that column's left edge.
                    x = GetLeftPixelPos(column, lineSpan) + kvp.Value.HorizontalOffset;
                    if (floatingPositioning == FloatingPositioning.LeftOfFirstNonWhitepsaceCharacter)
                    {
                        x -= kvp.Value.AdornmentWrapper.Child.ActualWidth;
                    }

                    // The result is then limited so the child does not overlap the first
                    // non-whitespace character: with that character at 40, x at 35 and width 10,
                    // the right edge 45 passes 40 and x becomes 30.
                    var desiredColumn = lineSpan.GetText().FirstIndexWhere((c, _) => !Char.IsWhiteSpace(c)) + 1;
                    var wouldXCollideWithFirstNonWhitespace = GetLeftPixelPos(desiredColumn, lineSpan);
                    if (wouldXCollideWithFirstNonWhitespace < x + kvp.Value.AdornmentWrapper.Child.ActualWidth)
                    {
                        x = wouldXCollideWithFirstNonWhitespace - kvp.Value.AdornmentWrapper.Child.ActualWidth;
                    }
                }
            }
            return x;
        }

        /// <summary>
        /// Treats column as 1-based, so column n means the character at lineSpan.Start + n - 1, and
        /// column 0 also maps to the first character. For column 3 it returns the left edge of the
        /// third character.
        /// </summary>
        private double GetLeftPixelPos(int column, SnapshotSpan lineSpan)
        {
            if (column == 0)
            {
                return _textView.TextViewLines.GetCharacterBounds(lineSpan.Start + column).Left;
            }
            else
            {
                return _textView.TextViewLines.GetCharacterBounds(lineSpan.Start + column - 1).Left;
            }
        }

        #endregion Private methods

        #region Nested Types

        /// <summary>
        /// Per-adornment state kept by the manager: the wrapper, layout mode, offsets and removal
        /// callback fixed at Visualize, plus flags the manager updates while positioning.
        /// </summary>
        internal class FloatingAdornmentEntry
        {
            public FloatingAdornmentEntry(double horizontalOffset, double verticalOffset, AdornmentWrapper adornmentWrapper, FloatingPositioning floatingPositioning, FloatingAdornmentRemovalCallback removalCallback, ColisionBehavior colisionBehavior)
            {
                HorizontalOffset = horizontalOffset;
                VerticalOffset = verticalOffset;
                AdornmentWrapper = adornmentWrapper;
                FloatingPositioning = floatingPositioning;
                RemovalCallback = removalCallback;
                ColisionBehavior = colisionBehavior;
            }

            /// <summary>
            /// Set and cleared only by AddAdornmentToLayer and RemoveAdornmentFromLayer, so this
            /// manager never adds the wrapper to the layer twice.
            /// </summary>
            public bool IsAddedToAdornmentLayer { get; set; }

            public double VerticalOffset { get; set; }
            public double HorizontalOffset { get; private set; }
            public AdornmentWrapper AdornmentWrapper { get; private set; }
            public FloatingPositioning FloatingPositioning { get; private set; }
            public ColisionBehavior ColisionBehavior { get; private set; }
            public FloatingAdornmentRemovalCallback RemovalCallback { get; private set; }
            public bool DoNotReposition { get; set; }
            /// <summary>
            /// Becomes true once the entry is placed; together with DoNotReposition it stops later
            /// passes from resetting Left.
            /// </summary>
            public bool HasBeenPositioned { get; set; }
            public bool AllowMouseDragRepositioning { get; set; }
            public AnchorTarget AnchorTarget { get; set; }
        }

        #endregion Nested Types
    }
}
