/*
 * A templated WPF content control that wraps pinned content in a main grid with a drag handle and
 * a movable strip of action buttons. OnApplyTemplate looks up the named template parts, fixes the
 * button-strip sizing and subscribes to mouse events on the main grid and the drag border.
 * Pressing the drag border sets IsMoveIconPressed, and releasing or leaving it clears the flag.
 * Entering the main grid places the button strip in the right column, or in the left column when
 * it would run past the right edge of the enclosing text view. The mouse handlers use fields that
 * OnApplyTemplate assigns, so they only work after the template has been applied.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.VisualStudio.Text.Editor;
using SolvaVex.Infrastructure.Common.UI.Utils;

namespace DebuggerShared.Visualizer.Pinned.Control
{
    /// <summary>
    /// OnApplyTemplate looks up the container, grid and border parts by name and casts them
    /// directly. If the grid or border is missing, the cast yields null and the event subscription
    /// that follows throws.
    /// </summary>
    [TemplatePart(Name = ButtonContainerName, Type = typeof(Border))]
    [TemplatePart(Name = ButtonName, Type = typeof(Button))]
    [TemplatePart(Name = DraggableName, Type = typeof(Border))]
    [TemplatePart(Name = MainGridName, Type = typeof(Grid))]
    public class ReusablePinnedControl : ContentControl
    {
        /// <summary>
        /// These strings must match the x:Name values used in the control template, because
        /// FindName looks the parts up by them.
        /// </summary>
        private const string ButtonContainerName = "PART_ActionButtonsContainer";
        private const string ButtonName = "PART_AdditionalFunctionalityButton";
        private const string DraggableName = "PART_DraggingAbilityPresentor";
        private const string MainGridName = "PART_MainGrid";

        /// <summary>
        /// The button container and the placeholder always take opposite ones of these two grid
        /// columns. MainGrid_OnMouseEnter swaps them together.
        /// </summary>
        private const int rightColumnIndex = 2;
        private const int leftColumnIndex = 0;

        private Border _container;
        private Button _button;
        private Border _border;
        private Grid _grid;

        /// <summary>
        /// Defaults to LeftToRight and becomes RightToLeft only when the buttons are moved to the
        /// left column.
        /// </summary>
        public static readonly DependencyProperty ActionButtonsFlowDirectionProperty =
            DependencyProperty.Register("ActionButtonsFlowDirection", typeof(FlowDirection), typeof(ReusablePinnedControl),
                new PropertyMetadata(FlowDirection.LeftToRight));

        public static readonly DependencyProperty ActionContainerMarginProperty =
            DependencyProperty.Register("ActionContainerMargin", typeof(Thickness), typeof(ReusablePinnedControl),
                new PropertyMetadata(new Thickness()));

        /// <summary>
        /// Derived in OnApplyTemplate as ButtonContainerWidth plus the right margin of
        /// ActionContainerMargin.
        /// </summary>
        public static readonly DependencyProperty ActionButtonContainerWidthProperty =
            DependencyProperty.Register("ActionButtonContainerWidth", typeof(double), typeof(ReusablePinnedControl),
                new PropertyMetadata(0d));

        public static readonly DependencyProperty ButtonContainerWidthProperty =
            DependencyProperty.Register("ButtonContainerWidth", typeof(double), typeof(ReusablePinnedControl), new PropertyMetadata(0d));

        public static readonly DependencyProperty PlaceholderColumnLocationProperty =
            DependencyProperty.Register("PlaceholderColumnLocation", typeof(int), typeof(ReusablePinnedControl), new PropertyMetadata(0));

        /// <summary>
        /// The default is the right column, so before the first mouse entry the buttons start on
        /// the right, opposite the placeholder's default of column 0.
        /// </summary>
        private static readonly DependencyProperty ActionButtonsContainerParentGridColumnLocationProperty =
            DependencyProperty.Register("ActionButtonsContainerParentGridColumnLocation", typeof(int), typeof(ReusablePinnedControl),
                new FrameworkPropertyMetadata(rightColumnIndex));

        /// <summary>
        /// Null metadata leaves the default at false. The drag-border handlers toggle this value.
        /// </summary>
        public static readonly DependencyProperty IsMoveIconPressedProperty = DependencyProperty.Register("IsMoveIconPressed", typeof(bool),
            typeof(ReusablePinnedControl), null);


        public static readonly DependencyProperty IsButtonCheckedProperty = DependencyProperty.Register("IsButtonChecked", typeof(bool),
            typeof(ReusablePinnedControl), null);

        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(ReusablePinnedControl),
            null);

        public static readonly DependencyProperty MoveIconSourceProperty = DependencyProperty.Register("MoveIconSource", typeof(Brush),
            typeof(ReusablePinnedControl), null);

        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object),
            typeof(ReusablePinnedControl), null);

        public static readonly DependencyProperty ButtonIconSourceProperty = DependencyProperty.Register("ButtonIconSource", typeof(Brush),
            typeof(ReusablePinnedControl), null);

        public static readonly DependencyProperty ActionButtonsContainerBackgroundProperty =
            DependencyProperty.Register("ActionButtonsContainerBackground",
                typeof(Brush), typeof(ReusablePinnedControl), new PropertyMetadata((object)null));

        static ReusablePinnedControl()
        {
            // Points the default style key at this type, so WPF applies the theme style for this
            // control and its template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ReusablePinnedControl), new FrameworkPropertyMetadata(typeof(ReusablePinnedControl)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The container is kept so the mouse-enter handler can read IsMouseOver and
            // ActualWidth from it.
            _container = (Border)Template.FindName(ButtonContainerName, this);
            // These values are reset on every template application, overwriting anything set
            // earlier. With a width of 16 and a right margin of 5, ActionButtonContainerWidth
            // comes out as 21.
            ButtonContainerWidth = 16d;
            ActionContainerMargin = new Thickness(5, 4, 5, 4);
            ActionButtonContainerWidth = ButtonContainerWidth + ActionContainerMargin.Right;


            _grid = (Grid) Template.FindName(MainGridName, this);
            // Placement is recomputed each time the pointer enters the grid rather than once, so
            // it follows the control's current position in the editor.
            _grid.MouseEnter += MainGrid_OnMouseEnter;

            _border = (Border) Template.FindName(DraggableName, this);
            // Down, up and leave together bracket a press on the drag handle.
            _border.MouseDown += BorderOnMouseDown;
            _border.MouseUp += BorderOnMouseUp;
            _border.MouseLeave += BorderOnMouseLeave;
        }

        private void BorderOnMouseLeave(object sender, MouseEventArgs mouseEventArgs)
        {
            // Clearing on leave keeps the pressed state from sticking when the button is released
            // outside the border, since MouseUp would not reach it then.
            IsMoveIconPressed = false;
        }

        private void BorderOnMouseDown(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            IsMoveIconPressed = true;
        }

        private void BorderOnMouseUp(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            IsMoveIconPressed = false;
        }

        private void MainGrid_OnMouseEnter(object sender, MouseEventArgs e)
        {
            // When the pointer is already over the button container, the current placement is left
            // unchanged, so the strip does not jump while it is in use.
            if (_container.IsMouseOver)
            {
                return;
            }

            // Resets to the right-side layout first. If no editor ancestor is found, or no
            // overflow is detected, this default stays in place.
            ActionButtonsContainerParentGridColumnLocation = rightColumnIndex;
            PlaceholderColumnLocation = leftColumnIndex;
            ActionButtonsFlowDirection = FlowDirection.LeftToRight;

            // Because of the as-cast, a result that is not a FrameworkElement is treated the same
            // as no ancestor.
            var editorForm = _grid.TryFindParent<IWpfTextView>() as FrameworkElement;
            if (editorForm != null)
            {
                // Maps the top-right corner of the grid's layout slot into editor coordinates to
                // find how far right the control reaches.
                var topRight = _grid.TransformToVisual(editorForm).Transform(LayoutInformation.GetLayoutSlot(_grid).TopRight);
                // Example: with an editor 800 wide, a top-right X of 790 and a container 21 wide,
                // 811 exceeds 800, so the strip moves to the left column and its buttons flow
                // right to left.
                if (editorForm.ActualWidth < topRight.X + _container.ActualWidth)
                {
                    ActionButtonsContainerParentGridColumnLocation = leftColumnIndex;
                    PlaceholderColumnLocation = rightColumnIndex;
                    ActionButtonsFlowDirection = FlowDirection.RightToLeft;
                }
            }
        }

        public FlowDirection ActionButtonsFlowDirection
        {
            get { return (FlowDirection)GetValue(ActionButtonsFlowDirectionProperty); }
            set { SetValue(ActionButtonsFlowDirectionProperty, value); }
        }


        /// <summary>
        /// The private setters on this and the following layout values mean only this class writes
        /// them. The template can still read them through bindings.
        /// </summary>
        public Thickness ActionContainerMargin
        {
            get { return (Thickness)GetValue(ActionContainerMarginProperty); }
            private set { SetValue(ActionContainerMarginProperty, value); }
        }

        public double ActionButtonContainerWidth
        {
            get { return (double)GetValue(ActionButtonContainerWidthProperty); }
            private set { SetValue(ActionButtonContainerWidthProperty, value); }
        }

        public double ButtonContainerWidth
        {
            get { return (double)GetValue(ButtonContainerWidthProperty); }
            private set { SetValue(ButtonContainerWidthProperty, value); }
        }

        public int PlaceholderColumnLocation
        {
            get { return (int)GetValue(PlaceholderColumnLocationProperty); }
            private set { SetValue(PlaceholderColumnLocationProperty, value); }
        }


        public int ActionButtonsContainerParentGridColumnLocation
        {
            get { return (int)GetValue(ActionButtonsContainerParentGridColumnLocationProperty); }
            private set { SetValue(ActionButtonsContainerParentGridColumnLocationProperty, value); }
        }

        /// <summary>
        /// The public setter lets outside code set the flag too. The border handlers overwrite it
        /// on the next press, release or leave.
        /// </summary>
        public bool IsMoveIconPressed
        {
            get { return (bool)GetValue(IsMoveIconPressedProperty); }
            set { SetValue(IsMoveIconPressedProperty, value); }
        }

        public bool IsButtonChecked
        {
            get { return (bool)GetValue(IsButtonCheckedProperty); }
            set { SetValue(IsButtonCheckedProperty, value); }
        }

        /// <summary>
        /// Brush for the drag-handle icon.
        /// </summary>
        public Brush MoveIconSource
        {
            get { return (Brush)GetValue(MoveIconSourceProperty); }
            set { SetValue(MoveIconSourceProperty, value); }
        }


        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        /// <summary>
        /// Brush for the action button's icon.
        /// </summary>
        public Brush ButtonIconSource
        {
            get { return (Brush)GetValue(ButtonIconSourceProperty); }
            set { SetValue(ButtonIconSourceProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public Brush ActionButtonsContainerBackground
        {
            get { return (Brush)GetValue(ActionButtonsContainerBackgroundProperty); }
            set { SetValue(ActionButtonsContainerBackgroundProperty, value); }
        }
    }
}
