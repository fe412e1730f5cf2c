/*
 * A Freezable that holds an object in its Context property. Being a Freezable lets it take part in
 * bindings and inheritance context even where it is not in the visual tree.
 */
using System.Windows;

namespace DebuggerShared.Helpers.Wpf
{
	public class DataContextProxy : Freezable
	{
		public static readonly DependencyProperty ContextProperty =
			DependencyProperty.Register("Context", typeof(object), 
			typeof(DataContextProxy), new PropertyMetadata(null));

		public object Context
		{
			get { return GetValue(ContextProperty); }
            set { SetValue(ContextProperty, value); }
		}

		/// <summary>
		/// Freezable requires this override to create new instances when it is cloned.
		/// </summary>
		protected override Freezable CreateInstanceCore()
		{
			return new DataContextProxy();
		}
	}
}
