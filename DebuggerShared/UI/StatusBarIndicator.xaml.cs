namespace DebuggerShared.UI
{
    /// <summary>
    /// The count of tracepoint messages not yet seen, shown in Visual Studio's status bar
    /// (data context: <see cref="StatusBarIndicatorViewModel"/>).
    /// </summary>
    public partial class StatusBarIndicator
    {
        public StatusBarIndicator()
        {
            InitializeComponent();
        }
    }
}
