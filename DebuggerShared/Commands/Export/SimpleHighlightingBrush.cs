/*
 * Wraps one frozen WPF SolidColorBrush as an AvalonEdit highlighting brush. For serialization it
 * stores only the brush's color, as text.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Rendering;

namespace DebuggerShared.Commands.Export
{
	[Serializable]
	sealed class SimpleHighlightingBrush : HighlightingBrush, ISerializable
	{
		readonly SolidColorBrush brush;
		
		public SimpleHighlightingBrush(SolidColorBrush brush)
		{
			// Freezing makes the brush read-only and usable across threads. It also freezes the
			// brush the caller passed in.
			brush.Freeze();
			this.brush = brush;
		}
		
		public SimpleHighlightingBrush(Color color) : this(new SolidColorBrush(color))
		{
		}
		
		SimpleHighlightingBrush(SerializationInfo info, StreamingContext context)
		{
			this.brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(info.GetString("color")));
			brush.Freeze();
		}
		
		public override Brush GetBrush(ITextRunConstructionContext context)
		{
			return brush;
		}
		
		public override string ToString()
		{
			return brush.ToString();
		}
		
		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// The color is stored with the invariant culture, for example "#FFFF0000" for opaque
			// red, which ColorConverter parses back in the serialization constructor.
			info.AddValue("color", brush.Color.ToString(CultureInfo.InvariantCulture));
		}
	}
}
