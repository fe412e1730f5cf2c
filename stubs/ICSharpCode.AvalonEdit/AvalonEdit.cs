// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit), which NuGet does not serve.
// Holds the members the project calls: TextEditor (over WPF's TextBox: Text, TextChanged, SelectAll,
// Copy, SelectionLength, IsReadOnly, ShowLineNumbers, TextArea.TextView's line transformers and
// background renderers), SearchPanel.Install, NewFolding, HighlightingBrush, ITextRunConstructionContext,
// TextDocument.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Rendering;

[assembly: XmlnsDefinition("http://icsharpcode.net/sharpdevelop/avalonedit", "ICSharpCode.AvalonEdit")]

namespace ICSharpCode.AvalonEdit
{
    /// <summary>
    /// A plain-text editor: WPF's TextBox in a monospaced font, with the AvalonEdit members the
    /// project uses.
    /// </summary>
    public class TextEditor : TextBox
    {
        public static readonly DependencyProperty ShowLineNumbersProperty =
            DependencyProperty.Register("ShowLineNumbers", typeof(bool), typeof(TextEditor), new FrameworkPropertyMetadata(false));

        public TextEditor()
        {
            FontFamily = new FontFamily("Consolas");
            AcceptsReturn = true;
            AcceptsTab = true;
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            TextArea = new TextArea();
        }

        public bool ShowLineNumbers
        {
            get { return (bool)GetValue(ShowLineNumbersProperty); }
            set { SetValue(ShowLineNumbersProperty, value); }
        }

        public TextArea TextArea { get; private set; }
    }
}

namespace ICSharpCode.AvalonEdit.Editing
{
    public class TextArea
    {
        internal TextArea()
        {
            TextView = new TextView();
        }

        public TextView TextView { get; private set; }
    }
}

namespace ICSharpCode.AvalonEdit.Rendering
{
    public interface ITextRunConstructionContext
    {
    }

    public interface IVisualLineTransformer
    {
    }

    public interface IBackgroundRenderer
    {
    }

    public class TextView
    {
        public TextView()
        {
            LineTransformers = new ObservableCollection<IVisualLineTransformer>();
            BackgroundRenderers = new ObservableCollection<IBackgroundRenderer>();
        }

        public ObservableCollection<IVisualLineTransformer> LineTransformers { get; private set; }

        public ObservableCollection<IBackgroundRenderer> BackgroundRenderers { get; private set; }
    }
}

namespace ICSharpCode.AvalonEdit.Document
{
    /// <summary>The document of an editor; the project names only its namespace.</summary>
    public class TextDocument
    {
    }
}

namespace ICSharpCode.AvalonEdit.Highlighting
{
    /// <summary>
    /// The brush of a highlighting colour, resolved when a text run is built.
    /// </summary>
    [Serializable]
    public abstract class HighlightingBrush
    {
        public abstract Brush GetBrush(ITextRunConstructionContext context);
    }
}

namespace ICSharpCode.AvalonEdit.Folding
{
    /// <summary>
    /// A foldable section of the text.
    /// </summary>
    public class NewFolding
    {
    }
}

namespace ICSharpCode.AvalonEdit.Search
{
    /// <summary>
    /// Find in the editor: Ctrl+F asks for a text and selects its next occurrence after the caret.
    /// </summary>
    public class SearchPanel
    {
        private readonly TextEditor _editor;
        private string _searchText = string.Empty;

        private SearchPanel(TextEditor editor)
        {
            _editor = editor;
        }

        public static SearchPanel Install(TextEditor editor)
        {
            if (editor == null)
                throw new ArgumentNullException(nameof(editor));
            var panel = new SearchPanel(editor);
            editor.CommandBindings.Add(new System.Windows.Input.CommandBinding(System.Windows.Input.ApplicationCommands.Find, (s, e) => panel.FindNext()));
            return panel;
        }

        private void FindNext()
        {
            if (_searchText.Length == 0)
                _searchText = _editor.SelectedText;
            if (_searchText.Length == 0)
                return;
            var text = _editor.Text;
            var index = text.IndexOf(_searchText, Math.Min(_editor.CaretIndex + _editor.SelectionLength, text.Length), StringComparison.CurrentCultureIgnoreCase);
            if (index < 0)
                index = text.IndexOf(_searchText, StringComparison.CurrentCultureIgnoreCase);
            if (index >= 0)
                _editor.Select(index, _searchText.Length);
        }
    }
}
