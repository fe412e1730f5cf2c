/*
 * Holds a sequence of formatted text fragments as an observable collection, and converts a plain
 * string into a single fragment of regular weight.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using DebuggerShared.Services;


namespace DebuggerShared.Visualizer.ContextActions
{
    public class RichText: ObservableObject
    {
        private ObservableCollection<RichTextFragment> _fragments;

        public RichText(IEnumerable<RichTextFragment> fragments)
        {
            Fragments = new ObservableCollection<RichTextFragment>(fragments);
        }

        public RichText(params RichTextFragment[] fragments)
        {
            Fragments = new ObservableCollection<RichTextFragment>(fragments);
        }

        public ObservableCollection<RichTextFragment> Fragments
        {
            get { return _fragments; }
            // Replacing the collection raises no change notification, unlike the other view models
            // here.
            set { _fragments = value; }
        }

        public static implicit operator RichText(string text)
        {
            return new RichText(new RichTextFragment(text, FontWeights.Regular));
        }

        /// <summary>
        /// Returns the text itself as its tooltip only when it has two or more fragments, and null
        /// when it has one or none.
        /// </summary>
        public RichText ToolTipText => Fragments.Count >= 2 ? this : null;

        public override string ToString()
        {
            // Joins the text of all fragments with no separator.
            return string.Join(string.Empty, Fragments.Select(f => f.ToString()));
        }
    }
}
