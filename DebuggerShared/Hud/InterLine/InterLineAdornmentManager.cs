/*
 * Reserves vertical space between editor lines for adornments supplied by an InterLineAdornmentTag
 * tagger, and draws and positions those adornments in a WPF text view. The editor calls
 * GetLineTransform for each formatted line. That call matches the tagger's tags on the line
 * against the _tags list of ActiveTag entries and returns the space needed above and below the
 * line. LayoutChanged then creates, positions or removes the adornment elements. Tag changes, size
 * changes and star changes call RefreshSizes, which recomputes widths and heights level by level
 * across nested tags. A snapshot change sets _delayTagChanges, so new and deleted tags wait for a
 * follow-up PerformLayout before they take or release space.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Hud;
using DebuggerShared.Hud.Implementation.Identifier;
using DebuggerShared.Hud.InterLine;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.StatementsVisualization.Model;
using DebuggerShared.Visualizer.StatementsVisualization.Model.ExpressionModel;
using EditorUtils;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Formatting;
using Microsoft.VisualStudio.Text.Tagging;

namespace DebuggerShared.Hud.InterLine
{
    /// <summary>
    /// As an ILineTransformSource this class supplies extra space per line, and _tags is reconciled
    /// from inside GetLineTransform while the editor formats lines, not directly in the tag-change
    /// handler.
    /// </summary>
    internal sealed class InterLineAdornmentManager : ILineTransformSource
    {
        private readonly IWpfTextView _view;
        private readonly IAdornmentLayer _layer;
        private readonly InterLineAdornmentExpander _expander;
        /// <summary>
        /// Each observer's StarsChanged event triggers RefreshSizes; the handlers are detached in
        /// OnTextViewClosed.
        /// </summary>
        private readonly IEnumerable<IStarsChangedObserver> _starsChangedObservers;
        /// <summary>
        /// Entries are matched to tagger results by reference identity of their Tag and leave the
        /// list only through RemoveTagAt, which also detaches their handlers.
        /// </summary>
        private readonly List<ActiveTag> _tags = new List<ActiveTag>();
        private ITagAggregator<InterLineAdornmentTag> _tagAggregator;
        /// <summary>
        /// Holds the spans of the current batched tag change and is non-null only while
        /// OnBatchedTagsChangedImpl runs, so lines inside them are rescanned even when they are not
        /// reformatted.
        /// </summary>
        private NormalizedSpanCollection _invalidatedSpans;
        /// <summary>
        /// PerformLayout does nothing unless this is true; it is set whenever another layout pass
        /// is needed.
        /// </summary>
        private bool _needsLayout;
        /// <summary>
        /// True after the formatted snapshot changed. While it is set, every line reports zero
        /// height, new tags are marked DelayTagCreation and deletions wait until PerformLayout
        /// clears it.
        /// </summary>
        private bool _delayTagChanges;
        /// <summary>
        /// Snapshot that all tracking spans are resolved against; LineTransformImpl moves it
        /// forward when a line from a different snapshot is formatted.
        /// </summary>
        private ITextSnapshot _currentSnapshot;
        private readonly ICodeLensFixer _codeLensFixer;
        /// <summary>
        /// Pixels of viewport width kept free to the right of a line's text when GetMaxWidth shares
        /// out the leftover space among expandable tags.
        /// </summary>
        private const double MINIMUM_SPACE_LEAVE_AT_THE_END = 200;
        /// <summary>
        /// Width budget GetMaxWidth returns for tags that cannot expand horizontally.
        /// </summary>
        private const int MinExpand = 60;

        public InterLineAdornmentManager(IWpfTextView view, InterLineAdornmentManagerFactory factory,
            InterLineAdornmentExpander interLineAdornmentExpander,
            IEnumerable<IStarsChangedObserver> starsChangedObservers)
        {
            _view = view;
            _tagAggregator = factory.TagAggregatorFactoryService.CreateTagAggregator<InterLineAdornmentTag>(view);
            _layer = view.GetAdornmentLayer("InterLineSolvaVexHud");
            _currentSnapshot = view.TextSnapshot;
            _tagAggregator.BatchedTagsChanged += OnBatchedTagsChanged;
            _view.LayoutChanged += OnLayoutChanged;
            _view.Closed += OnTextViewClosed;
            _expander = interLineAdornmentExpander;
            _starsChangedObservers = starsChangedObservers;
            // A real CodeLensFixer exists only when the view has a layer named "Inter Line
            // Adornment"; otherwise a no-op implementation is used, so callers never test for
            // null.
            _codeLensFixer = !_view.LayerExists("Inter Line Adornment")
                ? (ICodeLensFixer) new NullCodeLensFixer()
                : new CodeLensFixer(_expander, _view, this);
            foreach (var observer in _starsChangedObservers)
            {
                observer.StarsChanged += OnStarsChanged;
            }
        }

        private void OnStarsChanged(object sender, StarsChangedEventArgs starsChangedEventArgs)
        {
            RefreshSizes();
        }

        /// <summary>
        /// Any exception is logged and a default LineTransform is returned, so the line gets no
        /// extra space and formatting is not interrupted.
        /// </summary>
        public LineTransform GetLineTransform(ITextViewLine line, double yPosition, ViewRelativePosition placement)
        {
            try
            {
                return LineTransformImpl(line);
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Failed to create line transform in InterLineAdornmentManager.GetLineTransform", ex);
                return new LineTransform();
            }
        }

        private LineTransform LineTransformImpl(ITextViewLine line)
        {
            // Tracking spans of existing tags can shift in a new snapshot, so heights stay at zero
            // until the next PerformLayout settles positions.
            if (_currentSnapshot != line.Snapshot)
            {
                _delayTagChanges = true;
                _currentSnapshot = line.Snapshot;
            }
            NormalizedSnapshotSpanCollection spans = line.ExtentAsMappingSpan.GetSpans(_currentSnapshot);
            double above, below;
            // The && binds tighter than ||: rescan when the line is new or reformatted, or when a
            // pending invalidated span intersects its extent.
            if (line.Change == TextViewLineChange.NewOrReformatted || _invalidatedSpans != null 
                && _invalidatedSpans.IntersectsWith(new NormalizedSpanCollection(line.Extent.Span)))
            {
                // Mark-and-sweep: every known tag starting on this line is provisionally marked,
                // and the loop below clears the mark for tags the aggregator still reports. The
                // tags still marked are removed later in OnLayoutChangedImpl or PerformLayout.
                foreach (var t in _tags)
                {
                    if (line.ContainsBufferPosition(t.TrackingSpan.GetStartPoint(_currentSnapshot)))
                    {
                        t.NeedsToBeDeleted = true;
                    }
                }

                foreach (var t in _tagAggregator.GetTags(spans))
                {
                    var tag = t;
                    var tagSpans = tag.Span.GetSpans(line.Snapshot);
                    // A tag that does not map into this snapshot is skipped, so it stays marked if
                    // it was known.
                    if (tagSpans.Count == 0)
                    {
                        continue;
                    }
                    // Only the first mapped span is used; a tag mapping to [120,135) gets a
                    // tracking span starting at 120 with length 15, edge-inclusive so insertions
                    // at either end grow it.
                    var start = (int)tagSpans[0].Start;
                    var end = (int)tagSpans[0].End;
                    // Matching is by reference, so a tagger that returns a new tag object creates
                    // a new ActiveTag while the old one stays marked for deletion.
                    var existingTag = _tags.Find(t1 => ReferenceEquals(tag.Tag, t1.Tag));
                    if (existingTag != null)
                    {
                        existingTag.NeedsToBeDeleted = false;
                        existingTag.TrackingSpan = _currentSnapshot.CreateTrackingSpan(start, end - start, SpanTrackingMode.EdgeInclusive);
                    }
                    else
                    {
                        var activeTag = new ActiveTag(tag.Tag)
                        {
                            TrackingSpan = _currentSnapshot.CreateTrackingSpan(start, end - start, SpanTrackingMode.EdgeInclusive),
                            DelayTagCreation = _delayTagChanges,
                        };
                        // Width is measured on creation so later GetMaxWidth and RefreshSizes
                        // calls have a starting expression width.
                        activeTag.UpdateWidth(_view);
                        _tags.Add(activeTag);
                    }
                }
            }
            // Computed after reconciliation so that tags found in this pass are counted.
            above = GetHeightToInject(line, true);
            below = GetHeightToInject(line, false);

            return new LineTransform(above, below, 1);
        }

        /// <summary>
        /// Takes the tallest qualifying tag on the line, less any empty space the neighbouring
        /// lines offer when the tag conserves vertical space; a 50-pixel tag with 30 pixels free
        /// above requests 20. While changes are delayed, the result is 0.
        /// </summary>
        private double GetHeightToInject(ITextViewLine line, bool isAboveLine)
        {
            var height = 0.0;
            foreach (var t in _tags.Where(t => IsOnLine(line, t) && (t.Tag.IsAboveLine == isAboveLine)).ToArray())
            {
                if (!_delayTagChanges)
                {
                    // The tag's current height is copied into the ActiveTag here, so it only
                    // refreshes outside delay mode.
                    t.Height = t.Tag.Height;
                    double availableSpace = t.ShouldConserveVerticalSpace() ? t.AvailableEmptySpace : 0;
                    height = Math.Max(height, t.Height - availableSpace);
                }
            }
            return height;
        }

        /// <summary>
        /// A tag counts only after its creation delay ends. A tag marked for deletion still counts
        /// while changes are delayed, so its space does not vanish before the follow-up layout.
        /// </summary>
        private bool IsOnLine(ITextViewLine line, ActiveTag activeTag)
        {
            return !activeTag.DelayTagCreation
                   && (_delayTagChanges || !activeTag.NeedsToBeDeleted)
                   && line.ContainsBufferPosition(GetStartPoint(activeTag));
        }

        private SnapshotPoint GetStartPoint(ActiveTag activeTag)
        {
            return activeTag.TrackingSpan.GetStartPoint(_currentSnapshot);
        }

        private void OnLayoutChanged(object sender, TextViewLayoutChangedEventArgs e)
        {
            try
            {
                OnLayoutChangedImpl(sender, e);
            }
            catch (Exception exception)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Failed to update adornments on ITextView.LayoutChanged", exception);
            }
        }

        /// <summary>
        /// Handlers are detached first and tags are removed from the end so RemoveTagAt's indices
        /// stay valid; the aggregator is then disposed.
        /// </summary>
        private void OnTextViewClosed(object sender, EventArgs e)
        {
            _tagAggregator.BatchedTagsChanged -= OnBatchedTagsChanged;
            _view.LayoutChanged -= OnLayoutChanged;
            _view.Closed -= OnTextViewClosed;

            foreach (var observer in _starsChangedObservers)
            {
                observer.StarsChanged -= OnStarsChanged;
            }
            for (var i = _tags.Count - 1; i >= 0; i--)
            {
                RemoveTagAt(i);
            }

            _tagAggregator.Dispose();
            _tagAggregator = null;
        }

        private void OnBatchedTagsChanged(object sender, BatchedTagsChangedEventArgs e)
        {
            try
            {
                OnBatchedTagsChangedImpl(e);
            }
            catch (Exception exception)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Failed to act on tags changed", exception);
            }
        }

        /// <summary>
        /// Converts the changed spans to the current snapshot and exposes them through
        /// _invalidatedSpans while PerformLayout redisplays the view, so GetLineTransform rescans
        /// the intersecting lines.
        /// </summary>
        private void OnBatchedTagsChangedImpl(BatchedTagsChangedEventArgs e)
        {
            if (_view.IsClosed || e.Spans.Count <= 0) return;
            var spans = new List<Span>();
            foreach (var mappingSpan in e.Spans)
            {
                foreach (var span in mappingSpan.GetSpans(_currentSnapshot))
                {
                    spans.Add(span);
                }
            }
            try
            {
                _needsLayout = true;
                _invalidatedSpans = new NormalizedSpanCollection(spans);
                PerformLayout();
                RefreshSizes();
            }
            finally
            {
                // Cleared in finally, even if layout throws, so later ordinary reformatting does
                // not treat stale spans as invalidated.
                _invalidatedSpans = null;
                _codeLensFixer.SpaceOutTextUnderCodeLens();
            }
        }

        /// <summary>
        /// Runs after every editor layout. It removes marked tags, creates elements for tags on
        /// formatted lines and positions them. If anything was postponed, another PerformLayout is
        /// queued; otherwise delay mode ends here.
        /// </summary>
        private void OnLayoutChangedImpl(object sender, TextViewLayoutChangedEventArgs e)
        {
            _needsLayout = false;
            _codeLensFixer.HandleCodelensSubscriptions();
            for (var i = _tags.Count - 1; i >= 0; i--)
            {
                var tag = _tags[i];

                if (tag.NeedsToBeDeleted)
                {
                    // While changes are delayed, removal waits for PerformLayout, which removes
                    // marked tags itself.
                    if (_delayTagChanges)
                    {
                        _needsLayout = true;
                    }
                    else
                    {
                        RemoveTagAt(i);
                    }
                }
                else
                {
                    // Null when the tag's start is outside the formatted lines, as after
                    // scrolling; the tag is dropped, and GetLineTransform recreates it when the
                    // line is formatted again.
                    var line = GetTextViewLine(tag);
                    if (line == null)
                    {
                        RemoveTagAt(i);
                    }
                    else if (tag.DelayTagCreation)
                    {
                        _needsLayout = true;
                    }
                    else
                    {
                        if (!tag.IsAddedToAdornmentLayer)
                        {
                            // The flag is set before the factory runs, so a tag whose factory or
                            // element is null is not retried. HeightChanged is subscribed either
                            // way, matching RemoveTagAt, which unsubscribes whenever this flag is
                            // set.
                            tag.IsAddedToAdornmentLayer = true;
                            if (tag.Tag.AdornmentFactory != null)
                            {
                                var element = tag.Tag.AdornmentFactory(tag.Tag, _view, tag.TrackingSpan);
                                if (element != null)
                                {
                                    tag.Adornment = new AdornmentWrapper(element);
                                    tag.Tag.HorizontalOffsetChanged += OnHorizontalOffsetPropertyChanged;
                                    // With owner-controlled positioning the layer leaves the
                                    // element in place across layouts; this class moves it through
                                    // RenderTransform and removes it in RemoveTagAt.
                                    _layer.AddAdornment(AdornmentPositioningBehavior.OwnerControlled,
                                        null,
                                        null,
                                        tag.Adornment,
                                        null);
                                    tag.Adornment.SizeChanged += HandleSizeChanged;
                                }
                            }

                            tag.Tag.HeightChanged += OnHeightPropertyChanged;
                        }
                        if (tag.Adornment != null)
                            PositionAndScaleTag(line, tag.TrackingSpan.GetStartPoint(_currentSnapshot), tag);
                    }
                }
            }

            if (_needsLayout)
            {
                // Deferred to the dispatcher so the extra layout pass starts after this
                // LayoutChanged handler has returned.
                _view.VisualElement.Dispatcher.BeginInvoke(new Action(PerformLayout), DispatcherPriority.Normal);
            }
            else
            {
                _delayTagChanges = false;
            }
        }

        /// <summary>
        /// Walks lines away from the adorned line. Each blank line (end X of 0) adds its full
        /// height, and the first non-blank line adds 40% of its height if its text ends left of
        /// adornmentStartX, then stops. For example, two blank 16-pixel lines followed by a short
        /// 16-pixel line give 32 + 6.4 = 38.4.
        /// </summary>
        private double SumEmptySpace(IEnumerable<IWpfTextViewLine> lines, double adornmentStartX)
        {
            double sum = 0;
            foreach (var line in lines)
            {
                var lineEndX = GetLineEndX(line);
                if (lineEndX == 0)
                {
                    sum += line.Height;
                    continue;
                }
                if (lineEndX < adornmentStartX)
                {
                    double lineHeight = line.Height;
                    return sum + lineHeight * 0.4;
                }
                return sum;
            }
            return sum;
        }

        /// <summary>
        /// Returns null past the last formatted line.
        /// </summary>
        private IWpfTextViewLine GetNextLine(IWpfTextViewLine line)
        {
            var indexOfLine = _view.TextViewLines.GetIndexOfTextLine(line);
            if (indexOfLine + 1 >= _view.TextViewLines.Count)
                return null;
            return _view.TextViewLines[indexOfLine + 1];
        }

        /// <summary>
        /// Returns null before the first formatted line.
        /// </summary>
        private IWpfTextViewLine GetPreviousLine(IWpfTextViewLine line)
        {
            var indexOfLine = _view.TextViewLines.GetIndexOfTextLine(line);
            if (indexOfLine <= 0) return null;
            return _view.TextViewLines[indexOfLine - 1];
        }

        /// <summary>
        /// Returns 0 for a null line or when the last non-whitespace position is the line start,
        /// which covers blank lines; otherwise it returns the right pixel edge of that character.
        /// </summary>
        private double GetLineEndX(IWpfTextViewLine line)
        {
            if (line == null)
                return 0;
            var lastNonWhitespaceCharacter = GetLastNonWhitespaceCharacter(line);
            if (lastNonWhitespaceCharacter == line.Start)
                return 0;
            return line.GetCharacterBounds(lastNonWhitespaceCharacter).Right;
        }

        private IWpfTextViewLine GetTextViewLine(ActiveTag tag)
        {
            return _view.TextViewLines.GetTextViewLineContainingBufferPosition(tag.TrackingSpan.GetStartPoint(_currentSnapshot));
        }

        private void HandleSizeChanged(object sender, SizeChangedEventArgs e)
        {
            RefreshSizes();
        }

        /// <summary>
        /// Does nothing until every tag has an element with a positive measured width. It then
        /// resets widths and offsets and works through the levels, deepest nested tags first, so an
        /// enclosing tag can size itself from the level computed before it.
        /// </summary>
        private void RefreshSizes()
        {
            if (_tags.Any(t => t.Adornment == null || t.Adornment.Child == null || t.Adornment.Child.ActualWidth <= 0))
                return;

            foreach (var t in _tags)
            {
                // Every tag gets a fresh width budget before any expansion, since a tag's budget
                // depends on how many tags share its line.
                t._maxWidth = GetMaxWidth(t, _currentSnapshot);
                t.Tag.HorizontalOffset = 0;
                t.WidthPadding = null;
            }

            var bottomMostTags = GetBottomMostTags().ToList();
            var tagsByLevel = GetTagsByLevel().ToList();
            for (var level = 0; level < tagsByLevel.Count; level++)
            {
                foreach (var t in tagsByLevel[level])
                {
                    if (t.Adornment.HasAdornment)
                    {
                        var model = (IInterlineViewModel) t.Adornment.Child.DataContext;
                        if (model is ExpressionViewModel)
                        {
                            if (bottomMostTags.Contains(t))
                            {
                                t.UpdateWidth(_view);
                                // Only innermost expression tags size themselves and expand;
                                // enclosing ones take their width from the previous, deeper level.
                                _expander.Expand(t, model.ExpantionMode);
                                t.UpdateChildSizes();
                            }
                            else
                                t.UpdateWidth(_view, level, tagsByLevel[level - 1]);
                        }
                        if (model is IInterlineExpansionModeDecider)
                        {
                            _expander.Expand(t, model.ExpantionMode);
                        }

                        // A hidden model or one expanding to the right gets zero height, so it
                        // takes no vertical space between lines.
                        t.Tag.Height = model.IsVisible && model.ExpantionMode != ExpantionMode.Right
                            ? t.Tag.HeightCalculator(t.Adornment.ActualHeight, model)
                            : 0;
                    }
                }
            }
        }
        /// <summary>
        /// Budget for an expandable tag: the viewport width minus the line's text width, less the
        /// 200-pixel reserve, split equally among tags on that line, added to the tag's expression
        /// width and capped at MaxExpand. With viewport 1000, text 500, two tags, expression 80 and
        /// MaxExpand 400, the leftover is 300 and the result is 80 + 150 = 230.
        /// </summary>
        private double GetMaxWidth(ActiveTag t, ITextSnapshot textSnapshot)
        {
            var line = GetTextViewLine(t);

            if (t.Tag.CanExpandHorizontally(t.Adornment.Child.DataContext))
            {
                if (IsFakePreviewTag(t))
                {
                    if (t.GetSpan(textSnapshot).GetText().Contains("customer"))
                    {
                        return t.Tag.MaxExpand;
                    }
                }
                var freeSpaceToRight = _view.ViewportWidth - ActiveTag.GetTextWidthWithoutExpansions(line, line.Extent);
                var unusedSpace = Math.Max(0, freeSpaceToRight - MINIMUM_SPACE_LEAVE_AT_THE_END);

                var lineItemsCount = _tags.Count(tag => GetTextViewLine(tag) == line);
                return Math.Min(t.Tag.MaxExpand, t.ExpressionWidth + unusedSpace / lineItemsCount);
            }
            return MinExpand;
        }

        private static bool IsFakePreviewTag(ActiveTag t)
        {
            var identifierView = t.Adornment.Child as IdentifierAnnotationView;
            return identifierView != null && identifierView.IsPreview;
        }

        internal static SnapshotPoint GetFirstNonWhitespaceCharacter(IWpfTextViewLine line)
        {
            // The offset is clamped to at least 0, so the result never falls before line.Start.
            return line.Start + Math.Max(0, line.Extent.GetText().FirstIndexWhere((c, _) => !char.IsWhiteSpace(c)));
        }

        private static SnapshotPoint GetLastNonWhitespaceCharacter(IWpfTextViewLine line)
        {
            return line.Start + Math.Max(0, line.Extent.GetText().LastIndexWhere(c => !char.IsWhiteSpace(c)));
        }

        /// <summary>
        /// A tag is bottom-most when no other tag nests inside it according to
        /// ShouldExpandWidthBasedOnItemsBelowIt.
        /// </summary>
        private IEnumerable<ActiveTag> GetBottomMostTags()
        {
            return _tags.Where(tx => _tags.All(ty => tx == ty || !ShouldExpandWidthBasedOnItemsBelowIt(tx, ty)));
        }

        /// <summary>
        /// A tag is top-most within the given list when no other tag in that list contains it.
        /// </summary>
        private IEnumerable<ActiveTag> GetTopMostTags(List<ActiveTag> tags)
        {
            return tags.Where(tx => tags.All(ty => tx == ty || !ShouldExpandWidthBasedOnItemsBelowIt(ty, tx)));
        }
        
        private IEnumerable<IList<ActiveTag>> GetTagsByLevel()
        {
            // Reversed so that index 0 is the deepest level and level - 1 in RefreshSizes refers
            // to the level just inside the current one.
            return GetTagsByLevelFromTopDown().Reverse().ToList();
        }

        /// <summary>
        /// The first level is the outermost tags ordered by start. Each next level is the unused
        /// top-most remaining tags contained by some tag of the current level, and the walk stops
        /// when a level comes out empty. The used list is read lazily between yields.
        /// </summary>
        private IEnumerable<IList<ActiveTag>> GetTagsByLevelFromTopDown()
        {
            var used = new List<ActiveTag>();
            var level = GetTopMostTags(_tags).OrderBy(t => t.GetSpan(_currentSnapshot).Start).ToList();
            while (level.Any())
            {
                used.AddRange(level);
                yield return level;
                var topMostTags = GetTopMostTags(_tags.Except(used).ToList()).ToList();
                level = level.SelectMany(tx => topMostTags.Where(ty => ShouldExpandWidthBasedOnItemsBelowIt(tx, ty))).ToList();
            }
        }

        /// <summary>
        /// Nesting holds only when both models opt in and the parent's span contains the child's
        /// span in the view's current snapshot.
        /// </summary>
        private bool ShouldExpandWidthBasedOnItemsBelowIt(ActiveTag parent, ActiveTag child)
        {
            var parentModel = parent.GetDataContext();
            var childModel = child.GetDataContext();
            if (parentModel.ShouldExpandWidthBasedOnItemsBelowIt && childModel.ShouldExpandWidthBasedOnItemsBelowIt)
                return parent.GetSpan(_view.TextSnapshot).Contains(child.GetSpan(_view.TextSnapshot));
            return false;
        }

        /// <summary>
        /// Only height changes during an animation force relayout. The loop just confirms the tag
        /// is still tracked and runs PerformLayout at most once.
        /// </summary>
        private void OnHeightPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var tag = sender as InterLineAdornmentTag;
            if (tag == null || !tag.IsAnimating)
            {
                return;
            }

            foreach (var t in _tags.Where(t => ReferenceEquals(t.Tag, tag)))
            {
                _needsLayout = true;
                PerformLayout();
                break;
            }
        }

        private void OnHorizontalOffsetPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Skipped until this manager has caught up with the view's snapshot, because the
            // lookup below mixes _currentSnapshot positions with the view's lines.
            if (_currentSnapshot != _view.TextSnapshot)
                return;
            var tag = sender as InterLineAdornmentTag;
            if (tag == null)
            {
                return;
            }
            foreach (var t in _tags.Where(t => ReferenceEquals(t.Tag, tag)))
            {
                var position = t.TrackingSpan.GetStartPoint(_currentSnapshot);
                PositionAndScaleTag(_view.TextViewLines.GetTextViewLineContainingBufferPosition(position), position, t);
                break;
            }
        }

        /// <summary>
        /// X is HorizontalOffset plus either the character's left edge or the viewport's left edge,
        /// depending on the mode. Y offsets TextTop by the tag height scaled to the line, upward
        /// for above-line tags and downward otherwise. The frozen transform is then followed by a
        /// new measure of nearby empty space.
        /// </summary>
        private void PositionAndScaleTag(IWpfTextViewLine line,
                                         SnapshotPoint position, ActiveTag tag)
        {
            var x = tag.Tag.HorizontalOffset;
            if (tag.Tag.HorizontalPositioningMode == HorizontalPositioningMode.LineRelative)
            {
                x += line.GetCharacterBounds(position).Left;
            }
            else if (tag.Tag.HorizontalPositioningMode == HorizontalPositioningMode.ViewRelative)
            {
                x += _view.ViewportLeft;
            }
            tag.Adornment.RenderTransform = new MatrixTransform(1, 0, 0,
                line.LineTransform.VerticalScale, x,
                tag.Tag.IsAboveLine
                    ? line.TextTop - (tag.Tag.Height) * line.LineTransform.VerticalScale
                    : line.TextTop + (tag.Tag.Height) * line.LineTransform.VerticalScale);
            tag.Adornment.RenderTransform.Freeze();

            // Stored for the next GetHeightToInject, which subtracts it when the tag conserves
            // vertical space.
            tag.AvailableEmptySpace = CalcAvailableEmptySpace(line, tag, x);
        }

        private double CalcAvailableEmptySpace(IWpfTextViewLine line, ActiveTag tag, double horizontalOffset)
        {
            var upperLines = line.Generate(GetPreviousLine).Skip(1);
            var lowerLines = line.Generate(GetNextLine).Skip(1);
            return tag.Tag.IsAboveLine
                ? SumEmptySpace(upperLines, horizontalOffset)
                : SumEmptySpace(lowerLines, horizontalOffset);
        }

        /// <summary>
        /// Always drops the list entry. Handler removal happens only for tags that reached the
        /// adornment layer, and clearing, layer removal, unexpansion and RemovalCallback only for
        /// those that got an element.
        /// </summary>
        private void RemoveTagAt(int i)
        {
            var activeTag = _tags[i];
            _tags.RemoveAt(i);
            if (!activeTag.IsAddedToAdornmentLayer)
                return;
            activeTag.Tag.HeightChanged -= OnHeightPropertyChanged;
            if (activeTag.Adornment == null)
                return;
            // The element is captured before Clear so RemovalCallback still receives it.
            var element = activeTag.Adornment.Child;
            element.SizeChanged -= HandleSizeChanged;
            activeTag.Adornment.Clear();

            activeTag.Tag.HorizontalOffsetChanged -= OnHorizontalOffsetPropertyChanged;

            _layer.RemoveAdornment(activeTag.Adornment);
            _expander.UnExpand(activeTag);

            if (activeTag.Tag.RemovalCallback != null)
            {
                activeTag.Tag.RemovalCallback(_view, activeTag, element);
            }
        }

        /// <summary>
        /// Ends delay mode first: marked tags are removed and delayed tags released, so the
        /// following line transforms report real heights. It then forces relayout by redisplaying
        /// an edge line at its current offset, keeping either the bottom or the top still.
        /// </summary>
        private void PerformLayout()
        {
            try
            {
                if (_view.IsClosed || !_needsLayout)
                    return;
                _needsLayout = false;
                if (_delayTagChanges)
                {
                    _delayTagChanges = false;

                    for (var i = _tags.Count - 1; i >= 0; i--)
                    {
                        var tag = _tags[i];
                        if (tag.NeedsToBeDeleted)
                        {
                            RemoveTagAt(i);
                            continue;
                        }
                        tag.DelayTagCreation = false;
                    }
                }
                if (ShouldMoveUpwards())
                {
                    _view.DisplayTextLineContainingBufferPosition(_view.TextViewLines.LastVisibleLine.Start, _view.ViewportBottom - _view.TextViewLines.LastVisibleLine.Bottom, ViewRelativePosition.Bottom);
                }
                else
                {
                    _view.DisplayTextLineContainingBufferPosition(_view.TextViewLines.FirstVisibleLine.Start, _view.TextViewLines.FirstVisibleLine.Top - _view.ViewportTop, ViewRelativePosition.Top);
                }
            }
            catch (Exception exception)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("PerformLayout", exception);
            }
        }

        private bool ShouldMoveUpwards()
        {
            if (_tags.IsEmpty())
                return true;
            if (ElviRioSettings.Default.SimplifyBoxesShouldBeAboveLine 
                && HudVisualizationControllerBase.IsInteractingWithSolvaVexControl())
            {
                return true;
            }
            var adornedLines = _tags.Select(t => t.GetSpan(_view.TextSnapshot).Start).OrderBy(s => s);
            var formattedSpan = _view.TextViewLines.FormattedSpan;
            var startToFirstAdorned = CountLines(formattedSpan.Start, adornedLines.First());
            var lastAdornedToEnd = CountLines(adornedLines.Last(), formattedSpan.End);
            return lastAdornedToEnd < startToFirstAdorned;
        }

        private static int CountLines(SnapshotPoint start, SnapshotPoint end)
        {
            var snapshot = start.Snapshot;
            // Difference of line numbers, so two points on the same line count as 0.
            return snapshot.GetLineNumberFromPosition(end) - snapshot.GetLineNumberFromPosition(start);
        }

        public IEnumerable<ITextSnapshotLine> GetAdornedLines()
        {
            // Gives one snapshot line per adorned line, even when several tags start on it.
            return _tags.Select(t => t.GetSpan(_view.TextSnapshot).GetStartLine()).Distinct();
        }
    }
}
