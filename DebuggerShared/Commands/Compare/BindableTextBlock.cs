using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace DebuggerShared.Commands.Compare
{
	public class BindableTextBlock : TextBlock
	{
		/// <summary>
		/// List of <see cref="Inline"/> to bind to
		/// </summary>
		public ObservableCollection<Inline> InlineList {
			get { return ( ObservableCollection<Inline> ) GetValue( InlineListProperty ); }
			set { SetValue( InlineListProperty , value ); }
		}

		/// <summary>
		/// Identified the <see cref="InlineList"/> dependency property
		/// </summary>
		public static readonly DependencyProperty InlineListProperty =
			DependencyProperty.Register( "InlineList" ,
				typeof ( ObservableCollection<Inline> ) ,
				typeof ( BindableTextBlock ) ,
				new UIPropertyMetadata( null , OnPropertyChanged ) );

		/// <summary>
		/// Called when the <see cref="InlineList"/> dependency property is changed, updates the <see cref="TextBlock.Inlines"/> collection
		/// </summary>
		private static void OnPropertyChanged( DependencyObject sender , DependencyPropertyChangedEventArgs e )
		{
			var textBlock = sender as BindableTextBlock;
			var inlines = e.NewValue as ObservableCollection<Inline>;

			if ( textBlock == null )
				return;

			textBlock.Inlines.Clear();

			if ( inlines == null )
				return;

			foreach ( var inline in inlines )
				textBlock.Inlines.Add( inline );
		}
	}
}
