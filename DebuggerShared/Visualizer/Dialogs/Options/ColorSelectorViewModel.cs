/*
 * Holds five preset color choices plus one editable custom choice, tracks which one is selected,
 * and raises a single ColorChanged event with the resulting color. The event fires both when the
 * selection moves to another choice and when the selected choice's own color is edited. This works
 * because the selector subscribes only to the selected ColorViewModel and moves that subscription
 * with the selection. SetSelectedColor maps a plain color onto a matching preset or loads it into
 * the custom choice.
 */
using System;
using System.Windows.Media;
using DebuggerShared.Services;
using DebuggerShared.Extension_Methods;

namespace DebuggerShared.Visualizer.Dialogs.Options
{
    public class ColorSelectorViewModel : ObservableObject
    {
        public event EventHandler<ColorChangedEventArgs> ColorChanged;
        
        private ColorViewModel _selectedColor;

        private ColorViewModel _colorOption1;
        private ColorViewModel _colorOption2;
        private ColorViewModel _colorOption3;
        private ColorViewModel _colorOption4;
        private ColorViewModel _colorOption5;
        private ColorViewModel _customColor;

        public ColorViewModel ColorOption1
        {
            get { return _colorOption1; }
            set { Set(ref _colorOption1, value, nameof(ColorOption1)); }
        }

        public ColorViewModel ColorOption2
        {
            get { return _colorOption2; }
            set { Set(ref _colorOption2, value, nameof(ColorOption2)); }
        }
                
        public ColorViewModel ColorOption3
        {
            get { return _colorOption3; }
            set { Set(ref _colorOption3, value, nameof(ColorOption3)); }

        }

        public ColorViewModel ColorOption4
        {
            get { return _colorOption4; }
            set { Set(ref _colorOption4, value, nameof(ColorOption4)); }
        }

        public ColorViewModel ColorOption5
        {
            get { return _colorOption5; }
            set { Set(ref _colorOption5, value, nameof(ColorOption5)); }
        }
        
        public ColorViewModel CustomColor
        {
            get { return _customColor; }
            set { Set(ref _customColor, value, nameof(CustomColor)); }
        }

        public ColorViewModel SelectedColor
        {
            get { return _selectedColor; }
            set
            {
                // Unsubscribes from the old selection first, so later edits to a choice that is no
                // longer selected raise nothing here.
                if (_selectedColor != null)
                {
                    _selectedColor.ColorChanged -= SelectedColorOnColorChanged;
                }

                // ColorChanged is raised only when Set reports a change. Setting null reports a
                // null color.
                if (Set(ref _selectedColor, value, nameof(SelectedColor)))
                {
                    ColorChanged?.Invoke(this, new ColorChangedEventArgs(value?.Color));
                }

                // Resubscribes even when Set reports no change. The handler was just removed
                // above, so this keeps exactly one subscription on the current selection.
                if (_selectedColor != null)
                {
                    _selectedColor.ColorChanged += SelectedColorOnColorChanged;
                }
            }
        }

        /// <summary>
        /// Presets are checked in order, so when two presets share a color the first one wins. For
        /// example, a color equal to option 3 selects option 3, and any unmatched color overwrites
        /// CustomColor and selects it. All five presets and CustomColor must be set first, or this
        /// throws NullReferenceException.
        /// </summary>
        public void SetSelectedColor(Color color)
        {
            if (_colorOption1.Color == color)
            {
                SelectedColor = _colorOption1;
                return;
            }

            if (_colorOption2.Color == color)
            {
                SelectedColor = _colorOption2;
                return;
            }

            if (_colorOption3.Color == color)
            {
                SelectedColor = _colorOption3;
                return;
            }

            if (_colorOption4.Color == color)
            {
                SelectedColor = _colorOption4;
                return;
            }

            if (_colorOption5.Color == color)
            {
                SelectedColor = _colorOption5;
                return;
            }
            // Color is set before selecting. If custom is already selected, this edit raises
            // ColorChanged through the subscription and the selection below is unchanged. If it is
            // not selected, the edit raises nothing here and the selection change raises the
            // event.
            CustomColor.Color = color;
            SelectedColor = CustomColor;
        }

        private void SelectedColorOnColorChanged(object sender, EventArgs eventArgs)
        {
            // Reads the selected choice's color at the moment of the edit, so listeners get the
            // updated value.
            ColorChanged?.Invoke(this, new ColorChangedEventArgs(SelectedColor?.Color));
        }
    }

    /// <summary>
    /// One editable color that raises its own ColorChanged, besides the property notification, only
    /// when the value actually changes. The selector listens to this event to forward edits of the
    /// selected choice.
    /// </summary>
    public class ColorViewModel : ObservableObject
    {
        private Color _color;

        public event EventHandler ColorChanged;

        public ColorViewModel(Color color)
        {
            _color = color;
        }

        public Color Color
        {
            get { return _color; }
            set
            {
                if (Set(ref _color, value, nameof(Color)))
                {
                    ColorChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
    }
}
