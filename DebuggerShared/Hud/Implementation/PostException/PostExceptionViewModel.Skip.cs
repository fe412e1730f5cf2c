using DebuggerShared.Hud.Implementation.Precognition.ExceptionPrecognition;

namespace DebuggerShared.Hud.Implementation.PostException
{
    internal partial class PostExceptionViewModel
    {
        /// <summary>
        /// Skip sets the next statement after the one that threw, as the precognition HUD's skip does.
        /// </summary>
        private bool CanExcecuteSkip(object o)
        {
            return CurrentNode != null && ExceptionPrecognitionViewModel.IsInsideBlock(CurrentNode);
        }
    }
}
