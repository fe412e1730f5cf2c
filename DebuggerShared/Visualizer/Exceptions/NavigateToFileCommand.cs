/*
 * Carries the file path and line that a navigation request should open.
 */
namespace DebuggerShared.Visualizer.Exceptions
{
    public class NavigateToFileCommand
    {
        public string FileName { get; set; }
        public int LineNumber { get; set; }
    }
}
