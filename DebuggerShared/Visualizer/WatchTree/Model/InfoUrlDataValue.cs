using ProfilingServerShared;

namespace DebuggerShared.Visualizer.WatchTree.Model
{
    /// <summary>
    /// A link shown in a watch cell: its text and the address it opens.
    /// </summary>
    public class HyperlinkData
    {
        public HyperlinkData(string text, string url)
        {
            Text = text;
            Url = url;
        }

        public string Text { get; private set; }

        public string Url { get; private set; }
    }

    /// <summary>
    /// A value cell that shows a message followed by a link (NameValuePair.ShowHyperlink).
    /// </summary>
    public class InfoUrlDataValue : BlankDataValue
    {
        private readonly string _message;

        public InfoUrlDataValue(string message, HyperlinkData link)
        {
            _message = message;
            Link = link;
        }

        public HyperlinkData Link { get; private set; }

        public override string DisplayName
        {
            get { return _message; }
        }

        public override IDataValue ChangeDisplayName(string newName)
        {
            return this;
        }
    }
}
