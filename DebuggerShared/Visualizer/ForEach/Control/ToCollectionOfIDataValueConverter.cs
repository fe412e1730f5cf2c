/*
 * Binding converter that wraps a single value in a one-element array for places that expect a
 * collection of values; converting back always throws.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using ProfilingServerShared;

namespace DebuggerShared.Visualizer.ForEach.Control
{
[ValueConversion(typeof(IDataValue), typeof(IEnumerable<IDataValue>))]
class ToCollectionOfIDataValueConverter : IValueConverter
{
	public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
	{
		return new[] {(IDataValue) value};
	}

	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
	{
		throw new NotSupportedException();
	}
}
}
