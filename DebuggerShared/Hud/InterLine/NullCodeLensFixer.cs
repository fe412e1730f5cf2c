/*
 * Implements ICodeLensFixer with empty methods, so callers can invoke it without checks.
 */
namespace DebuggerShared.Hud.InterLine
{
    internal class NullCodeLensFixer : ICodeLensFixer
    {
        public void SpaceOutTextUnderCodeLens()
        {
        }

        public void HandleCodelensSubscriptions()
        {
        }
    }
}
