/*
 * Attaches to a column header's gripper Thumb and resizes the column linked to it through the
 * attached Column property. Starting a drag turns on the ListView's UseCache flag and saves the
 * column's Width. Each drag delta adds the horizontal change to the column's recorded actual
 * width. Completing the drag restores the saved width if it was cancelled and turns UseCache off
 * again. Double-clicking resets the column's measurement so it auto-sizes again. While attached,
 * the thumb shows a split cursor loaded from the framework assembly that defines
 * GridViewColumnHeader, and the previous cursor comes back on detach.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security;
using System.Security.Permissions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using AutoSizingGridView.Helpers;
using System.Windows.Interactivity;

namespace AutoSizingGridView
{
    public class ColumnGripperBehavior : Behavior<Thumb>
    {
        private double _columnOriginalWidth;
        private ListView _listViewAncestor;
        /// <summary>
        /// Width floor that ResizeColumn applies when a drag shrinks a column.
        /// </summary>
        private const double minWidth = 15;

        private ListView ListViewAncestor
        {
            get
            {
                if (_listViewAncestor == null)
                {
                    // Resolved upward from the thumb on first use and then cached.
                    _listViewAncestor = VisualTreeHelpers.TryFindParent<ListView>(AssociatedObject);
                }
                return _listViewAncestor;
            }
        }

        protected override void OnAttached()
        {
            AssociatedObject.DragStarted += OnColumnHeaderGripperDragStarted;
            AssociatedObject.DragDelta += OnColumnHeaderResize;
            AssociatedObject.DragCompleted += OnColumnHeaderGripperDragCompleted;
            AssociatedObject.MouseDoubleClick += OnGripperDoubleClicked;

            // The existing cursor is kept so OnDetaching can put it back.
            _originalCursor = AssociatedObject.Cursor;
            AssociatedObject.Cursor = SplitCursor;
        }

        private void OnGripperDoubleClicked(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            var column = GridViewExtensions.GetColumn(AssociatedObject);
            if (column == null)
            {
                return;
            }
            column.ResetMeasure();
            mouseButtonEventArgs.Handled = true;
        }

        private void OnColumnHeaderGripperDragStarted(object sender, DragStartedEventArgs dragStartedEventArgs)
        {
            var column = GridViewExtensions.GetColumn(AssociatedObject);
            if (column == null)
            {
                return;
            }
            // UseCache stays true for the whole drag, until the completion handler clears it.
            ListViewAncestor.SetUseCache(true);
            // This saves Width, not the actual width; for an auto-sized column that is NaN, so
            // cancelling returns the column to auto sizing.
            _columnOriginalWidth = column.Width;
            dragStartedEventArgs.Handled = true;
        }

        private void OnColumnHeaderResize(object sender, DragDeltaEventArgs dragDeltaEventArgs)
        {
            var column = GridViewExtensions.GetColumn(AssociatedObject);
            if (column == null)
            {
                return;
            }
            ResizeColumn(column, dragDeltaEventArgs.HorizontalChange);
            dragDeltaEventArgs.Handled = true;
        }

        private static void ResizeColumn(GridViewColumn column, double delta)
        {
            // The base is the tracked ActualWidth attached value, not Width, so a drag on an
            // auto-sized column with a NaN Width still starts from a number.
            var actualWidth = column.GetActualWidth();
            var newWidth = actualWidth + delta;

            //if user reached gripper min value (15) and still tries to minimize the column width, give the user a minimum cushion of deltaX pixels. 
            if (DoubleUtil.LessThan(delta, 0) && DoubleUtil.LessThanOrClose(newWidth, minWidth))
            {
                // Example: an actual width of 20 with a delta of -8 gives 12, which is raised to
                // 15. A column already 10 wide with a delta of -3 gives 7 and stays at 10.
                newWidth = Math.Min(minWidth, actualWidth);
            }

            // Assigning Width makes the column's width explicit, replacing auto sizing until
            // ResetMeasure sets it back to NaN.
            column.Width = newWidth;
        }

        private void OnColumnHeaderGripperDragCompleted(object sender, DragCompletedEventArgs dragCompletedEventArgs)
        {
            var column = GridViewExtensions.GetColumn(AssociatedObject);
            if (column == null)
            {
                return;
            }
            if (dragCompletedEventArgs.Canceled)
            {
                // Restores the width captured when the drag started, including NaN.
                column.Width = _columnOriginalWidth;
            }
            ListViewAncestor.SetUseCache(false);
            dragCompletedEventArgs.Handled = true;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.DragStarted -= OnColumnHeaderGripperDragStarted;
            AssociatedObject.DragDelta -= OnColumnHeaderResize;
            AssociatedObject.DragCompleted -= OnColumnHeaderGripperDragCompleted;
            AssociatedObject.MouseDoubleClick -= OnGripperDoubleClicked;

            AssociatedObject.Cursor = _originalCursor;
        }

        #region Cursor Handling

        private Cursor _originalCursor;

        private static Cursor _splitCursorCache;
        private Cursor SplitCursor
        {
            get
            {
                if (_splitCursorCache == null)
                {
                    // Loaded once and held in a static field shared by every instance of the
                    // behavior.
                    _splitCursorCache = GetCursor(c_SPLIT);
                }
                return _splitCursorCache;
            }
        }

        // same as above, but for "SplitOpen"
        private static Cursor _splitOpenCursorCache;
        private Cursor SplitOpenCursor
        {
            get
            {
                if (_splitOpenCursorCache == null)
                {
                    _splitOpenCursorCache = GetCursor(c_SPLITOPEN);
                }
                return _splitOpenCursorCache;
            }
        }

        /// <summary>
        /// Builds the cursor from a resource stream of the assembly that defines
        /// GridViewColumnHeader; an unknown ID or a missing resource gives null.
        /// </summary>
        [SecurityCritical, SecurityTreatAsSafe]
        private Cursor GetCursor(int cursorID)
        {
            Cursor cursor = null;
            Stream cursorStream = null;
            // System.Windows.Controls.GridViewColumnHeader.SplitterCursorKey would be better used here, but it's not public
            var assembly = typeof(GridViewColumnHeader).Assembly;

            if (cursorID == c_SPLIT)
            {
                cursorStream = assembly.GetManifestResourceStream("split.cur");
            }
            else if (cursorID == c_SPLITOPEN)
            {
                cursorStream = assembly.GetManifestResourceStream("splitopen.cur");
            }

            if (cursorStream != null)
            {
                var permissionSet = new PermissionSet(null);
                var permission = new FileIOPermission(PermissionState.None)
                {
                    AllLocalFiles = FileIOPermissionAccess.Write
                };
                permissionSet.AddPermission(permission);
                permissionSet.AddPermission(new EnvironmentPermission(PermissionState.Unrestricted));
                permissionSet.AddPermission(new SecurityPermission(SecurityPermissionFlag.UnmanagedCode));
                // The asserted permissions cover only the Cursor constructor call, and the finally
                // block reverts them even if that call throws.
                permissionSet.Assert();
                try
                {
                    cursor = new Cursor(cursorStream);
                }
                finally
                {
                    CodeAccessPermission.RevertAssert();
                }
            }
            return cursor;
        }

        /// <summary>
        /// Identifiers that GetCursor compares against to choose which cursor resource to load.
        /// </summary>
        private const int c_SPLIT = 100;
        private const int c_SPLITOPEN = 101;

        #endregion
    }
}
