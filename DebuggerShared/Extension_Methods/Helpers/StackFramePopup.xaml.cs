namespace DebuggerShared.Extension_Methods.Helpers
{
    /// <summary>
    /// Lists the symbols a call-stack entry may stand for; choosing one goes to it
    /// (data context: <see cref="StackFramePopupViewModel"/>).
    /// </summary>
    public partial class StackFramePopup
    {
        public StackFramePopup()
        {
            InitializeComponent();
        }
    }
}
