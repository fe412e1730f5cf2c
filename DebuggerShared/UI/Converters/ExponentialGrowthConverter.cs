/*
 * Turns the rendered width of a TextBox's or code Editor's text into a width value for a
 * multi-binding. The value is rounded up to the next step of a geometric series and then padded.
 * The constructor builds the step table once. Convert measures the first bound value with
 * FormattedText in that control's font, picks a step and adds a fixed margin, so the result only
 * changes when the text crosses a step boundary. Converting back is not supported.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

using DebuggerShared.UI.CodeEditor;

namespace DebuggerShared.UI.Converters
{
    public class ExponentialGrowthConverter : IMultiValueConverter
    {
        private const double GrowthFactor = 1.5;
        private const double MaxValueNecessary = 800;
        private const double StartValue = 20;
        private const double Addition = 100;

        public double? MinValue { get; set; }

        public ExponentialGrowthConverter()
        {
            CreateGrowthArr();
        }

        /// <summary>
        /// With start 20 and factor 1.5 the table is 20, 30, 45, 67.5, 101.25, 151.875, 227.8125,
        /// 341.71875, 512.578125, 768.8671875. The next value, about 1153, is not below 800, so ten
        /// entries are stored.
        /// </summary>
        private void CreateGrowthArr()
        {
            var growthArr = new List<double>();
            for (double i = StartValue; i < MaxValueNecessary; i *= GrowthFactor)
            {
                growthArr.Add(i);
            }

            _growthArr = growthArr.ToArray();
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var tbControl = (values[0] is TextBox) ? (TextBox) values[0]: null;
            var AvalonTextEditor = (values[0] is Editor) ? (Editor)values[0] : null;

            var size = tbControl == null ? MeasureString(AvalonTextEditor).Width : MeasureString(tbControl).Width;
            int sizeIndex = -1;
            for (int i = 0; i < _growthArr.Length; i++)
            {
                // Thresholds are the steps shifted down by StartValue (0, 10, 25, 47.5, ...).
                // Because they rise, sizeIndex ends at the last threshold the width reaches; for
                // example, width 50 passes 47.5 and gives index 3.
                if (size >= _growthArr[i] - StartValue)
                {
                    sizeIndex = i;
                }
            }
            // Past the last threshold the measured width itself is used; otherwise the next step
            // up is used, so width 50 yields 101.25 and returns 201.25 unless MinValue is larger.
            // A null editor text measures as Size.Empty, whose negative-infinite width leaves
            // sizeIndex at -1 and selects the first step, 20, for a result of 120.
            var index = sizeIndex == _growthArr.Length - 1 ? size : _growthArr[Math.Min(_growthArr.Length - 1, sizeIndex + 1)];
            return Math.Max(index + Addition, MinValue ?? 0);
        }

        private  Size MeasureString(TextBox tb)
        {
            var formattedText = new FormattedText(
                tb.Text,
                CultureInfo.CurrentUICulture,
                FlowDirection.LeftToRight,
                new Typeface(tb.FontFamily, tb.FontStyle, tb.FontWeight, tb.FontStretch),
                tb.FontSize,
                Brushes.Black);

            return new Size(formattedText.Width, formattedText.Height);;
        }

        private Size MeasureString(Editor ed)
        {
            if (ed.TextToEdit == null)
                return Size.Empty;
            var formattedText = new FormattedText(
                ed.TextToEdit,
                CultureInfo.CurrentUICulture,
                FlowDirection.LeftToRight,
                new Typeface(ed.FontFamily, ed.FontStyle,ed.FontWeight,ed.FontStretch),
                ed.FontSize,
                Brushes.Black);

            return new Size(formattedText.Width, formattedText.Height);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        private double[] _growthArr;
    }
}
