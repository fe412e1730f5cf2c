/*
 * Lets the user pick one of six preset colour items or a custom item in a templated list box, and
 * keeps the list box selection and the SelectedColor property in step in both directions.
 * OnApplyTemplate finds the named template parts and wires their events. Choosing an item writes
 * that item's DataContext into SelectedColor, and setting SelectedColor selects the item whose
 * DataContext equals that value. The shared _listenToChanges flag stops each direction from
 * echoing back into the other. Changing the colour picker or releasing the left button on the
 * custom item selects the custom item.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace SolvaVex.Infrastructure.Common.UI.Controls
{
    [TemplatePart(Name = ColorListBoxName, Type = typeof(ListBox))]
    [TemplatePart(Name = ListBoxItemName1, Type = typeof(ListBoxItem))]
    [TemplatePart(Name = ListBoxItemName2, Type = typeof(ListBoxItem))]
    [TemplatePart(Name = ListBoxItemName3, Type = typeof(ListBoxItem))]
    [TemplatePart(Name = ListBoxItemName4, Type = typeof(ListBoxItem))]
    [TemplatePart(Name = ListBoxItemName5, Type = typeof(ListBoxItem))]
    [TemplatePart(Name = ListBoxItemName6, Type = typeof(ListBoxItem))]
    [TemplatePart(Name = ListBoxItemCustomName, Type = typeof(ListBoxItem))]
    [TemplatePart(Name = ColorPickerName, Type = typeof(ColorPicker))]
    public class ColorSelector : Control
    {
        #region Constants

        /// <summary>
        /// These strings must match the x:Name values in the control's template, because
        /// OnApplyTemplate looks each part up by name. A missing part, or one of another type,
        /// leaves its field null because of the as casts.
        /// </summary>
        public const string ColorListBoxName = "Part_ColorsListBox";
        public const string ListBoxItemName1 = "PART_ListBoxItemColor1";
        public const string ListBoxItemName2 = "PART_ListBoxItemColor2";
        public const string ListBoxItemName3 = "PART_ListBoxItemColor3";
        public const string ListBoxItemName4 = "PART_ListBoxItemColor4";
        public const string ListBoxItemName5 = "PART_ListBoxItemColor5";
        public const string ListBoxItemName6 = "PART_ListBoxItemColor6";
        public const string ListBoxItemCustomName = "PART_ListBoxItemColorPicker";

        public const string ColorPickerName = "PART_ColorPicker";

        #endregion Constants

        #region Fields

        private ListBox _colorListBox;
        private ListBoxItem _colorListBoxItem1;
        private ListBoxItem _colorListBoxItem2;
        private ListBoxItem _colorListBoxItem3;
        private ListBoxItem _colorListBoxItem4;
        private ListBoxItem _colorListBoxItem5;
        private ListBoxItem _colorListBoxItem6;
        private ListBoxItem _customColorListBoxItem;
        private ColorPicker _colorPicker;
        /// <summary>
        /// Holds the seven items in a fixed order, ending with the custom item.
        /// UpdateSelectedListBoxItem searches it to map a colour value back to its item, and it is
        /// filled in OnApplyTemplate.
        /// </summary>
        private readonly List<ListBoxItem> _allListBoxItems = new List<ListBoxItem>();
        /// <summary>
        /// This flag is false while one side is being updated from the other, so the change event
        /// this raises on the other side returns early instead of writing back. Every method that
        /// clears it restores it to true in a finally block, even if the update throws.
        /// </summary>
        private bool _listenToChanges = true;

        #endregion Fields

        #region Ctor

        /// <summary>
        /// Every colour property is registered as object with a null default, so values of any type
        /// can be used, as long as an equal value sits in an item's DataContext. Only
        /// SelectedColor has a change callback. The style key override makes the control take its
        /// template from a style keyed on ColorSelector.
        /// </summary>
        static ColorSelector()
        {
            Color1Property = DependencyProperty.Register("Color1", typeof(object), typeof(ColorSelector), new PropertyMetadata(null));
            Color2Property = DependencyProperty.Register("Color2", typeof(object), typeof(ColorSelector), new PropertyMetadata(null));
            Color3Property = DependencyProperty.Register("Color3", typeof(object), typeof(ColorSelector), new PropertyMetadata(null));
            Color4Property = DependencyProperty.Register("Color4", typeof(object), typeof(ColorSelector), new PropertyMetadata(null));
            Color5Property = DependencyProperty.Register("Color5", typeof(object), typeof(ColorSelector), new PropertyMetadata(null));
            Color6Property = DependencyProperty.Register("Color6", typeof(object), typeof(ColorSelector), new PropertyMetadata(null));
            CustomColorProperty = DependencyProperty.Register("CustomColor", typeof(object), typeof(ColorSelector), new PropertyMetadata(null));
            SelectedColorProperty = DependencyProperty.Register("SelectedColor", typeof(object), typeof(ColorSelector),
                new PropertyMetadata(null, OnSelectedColorChanged));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorSelector), new FrameworkPropertyMetadata(typeof(ColorSelector)));
        }

        #endregion Ctor



        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The handlers are removed before they are added again further down, so repeated
            // template applications do not subscribe the same handler twice.
            if (_colorListBox != null)
            {
                _colorListBox.SelectionChanged -= OnColorListBox_SelectionChanged;
            }

            // Each part is looked up again on every template application, so elements of a
            // replaced template are not kept.
            _colorListBox = GetTemplateChild(ColorListBoxName) as ListBox;

            _colorListBoxItem1 = GetTemplateChild(ListBoxItemName1) as ListBoxItem;

            _colorListBoxItem2 = GetTemplateChild(ListBoxItemName2) as ListBoxItem;

            _colorListBoxItem3 = GetTemplateChild(ListBoxItemName3) as ListBoxItem;

            _colorListBoxItem4 = GetTemplateChild(ListBoxItemName4) as ListBoxItem;

            _colorListBoxItem5 = GetTemplateChild(ListBoxItemName5) as ListBoxItem;

            _colorListBoxItem6 = GetTemplateChild(ListBoxItemName6) as ListBoxItem;

            if (_customColorListBoxItem != null)
            {
                _customColorListBoxItem.PreviewMouseLeftButtonUp -= OnCustomColorListBoxItemMouseLeftButtonUp;
            }

            _customColorListBoxItem = GetTemplateChild(ListBoxItemCustomName) as ListBoxItem;

            _allListBoxItems.Clear();
            _allListBoxItems.AddRange(new[]
            {
                _colorListBoxItem1,
                _colorListBoxItem2,
                _colorListBoxItem3,
                _colorListBoxItem4,
                _colorListBoxItem5,
                _colorListBoxItem6,
                _customColorListBoxItem
            });

            if (_colorPicker != null)
            {
                _colorPicker.SelectedColorChanged -= OnColorPicker_SelectedColorChanged;
            }

            _colorPicker = GetTemplateChild(ColorPickerName) as ColorPicker;

            if (_colorPicker != null)
            {
                _colorPicker.SelectedColorChanged += OnColorPicker_SelectedColorChanged;
            }

            if (_customColorListBoxItem != null)
            {
                _customColorListBoxItem.PreviewMouseLeftButtonUp += OnCustomColorListBoxItemMouseLeftButtonUp;
            }

            if (_colorListBox != null)
            {
                _colorListBox.SelectionChanged += OnColorListBox_SelectionChanged;
            }
        }

        #region Color props

        public static readonly DependencyProperty Color1Property;
        public static readonly DependencyProperty Color2Property;
        public static readonly DependencyProperty Color3Property;
        public static readonly DependencyProperty Color4Property;
        public static readonly DependencyProperty Color5Property;
        public static readonly DependencyProperty Color6Property;
        public static readonly DependencyProperty CustomColorProperty;

        public object Color1
        {
            get { return GetValue(Color1Property); }
            set { SetValue(Color1Property, value); }
        }

        public object Color2
        {
            get { return GetValue(Color2Property); }
            set { SetValue(Color2Property, value); }
        }

        public object Color3
        {
            get { return GetValue(Color3Property); }
            set { SetValue(Color3Property, value); }
        }

        public object Color4
        {
            get { return GetValue(Color4Property); }
            set { SetValue(Color4Property, value); }
        }

        public object Color5
        {
            get { return GetValue(Color5Property); }
            set { SetValue(Color5Property, value); }
        }

        public object Color6
        {
            get { return GetValue(Color6Property); }
            set { SetValue(Color6Property, value); }
        }

        public object CustomColor
        {
            get { return GetValue(CustomColorProperty); }
            set { SetValue(CustomColorProperty, value); }
        }


        #endregion Color props


        #region public props

        public static readonly DependencyProperty SelectedColorProperty;

        static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var selector = d as ColorSelector;
            if (selector == null)
            {
                return;
            }

            // A SelectedColor set before the template is applied, for example during
            // initialisation, forces ApplyTemplate so that the list box exists. If the list box
            // still cannot be found, the value is stored but no item is selected.
            if (selector._colorListBox == null)
            {
                if (!selector.ApplyTemplate() || selector._colorListBox == null)
                {
                    return;
                }
            }

            // When the change comes from OnColorListBox_SelectionChanged through
            // UpdateSelectColor, the flag is already false. In that case the list box, which
            // already shows the item, is left alone.
            if (!selector._listenToChanges)
            {
                return;
            }

            try
            {
                selector._listenToChanges = false;

                selector.UpdateSelectedListBoxItem(e.NewValue);
            }
            finally
            {
                selector._listenToChanges = true;
            }
        }

        private void UpdateSelectedListBoxItem(object newValue)
        {
            // Values are compared with Equals, so a separately boxed but equal struct still
            // finds its item. Missing template parts are skipped.
            var selected = _allListBoxItems.FirstOrDefault(p => p != null && Equals(p.DataContext, newValue));
            // A null result clears the selection, which raises SelectionChanged. The flag set by
            // the caller makes that handler return, so null is not written back into
            // SelectedColor.
            _colorListBox.SelectedItem = selected;
        }

        public object SelectedColor
        {
            get { return GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        #endregion public props

        #region Event handlers

        private void OnColorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<System.Windows.Media.Color?> e)
        {
            if (_colorListBox == null)
            {
                return;
            }

            // Any colour change in the picker makes the custom item the selection. That raises
            // SelectionChanged, and SelectedColor then becomes the custom item's DataContext.
            _colorListBox.SelectedItem = _customColorListBoxItem;
        }

        /// <summary>
        /// This handler is attached to PreviewMouseLeftButtonUp, which tunnels. It therefore runs
        /// before the item's child elements handle the release, and selects the custom item
        /// wherever inside it the button is released.
        /// </summary>
        private void OnCustomColorListBoxItemMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_colorListBox == null)
            {
                return;
            }

            _colorListBox.SelectedItem = _customColorListBoxItem;

        }

        private void OnColorListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var listBox = sender as ListBox;
            if (listBox == null)
            {
                return;
            }

            // This returns early when the selection was set by OnSelectedColorChanged, so
            // SelectedColor is not reassigned to the value it already holds.
            if (!_listenToChanges)
            {
                return;
            }

            try
            {
                _listenToChanges = false;
                // SelectedItem is treated as one of the ListBoxItem parts. Any other selection, or
                // none, casts to null and SelectedColor becomes null.
                var selectedColor = listBox.SelectedItem as ListBoxItem;
                UpdateSelectColor(selectedColor);
            }
            finally
            {
                _listenToChanges = true;
            }
        }

        private void UpdateSelectColor(ListBoxItem listBoxItem)
        {
            // Assigning a local value can replace a binding that is not two-way, so the binding in
            // place is captured first. It is then re-applied, which creates a fresh binding
            // expression that reads its source again.
            var sourceBinding = GetBindingExpression(SelectedColorProperty)?.ParentBinding;

            SelectedColor = listBoxItem?.DataContext;

            if (sourceBinding != null)
            {
                SetBinding(SelectedColorProperty, sourceBinding);
            }
        }

        #endregion Event handlers
    }
}
