namespace DebuggerShared.Visualizer.QuickAttach.Attach_As_Admin
{
    /// <summary>
    /// A dialog the quick-attach engine shows and waits for (the conflicts window).
    /// </summary>
    public interface IWindow
    {
        bool? ShowDialog();

        void Close();
    }
}
