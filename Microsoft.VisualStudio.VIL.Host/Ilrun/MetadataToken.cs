/*
 * Under the ECMA-335 token layout, a token counts as null when its low 24-bit row index is zero,
 * whatever its table byte; 0x02000000 is null.
 */
namespace Ilrun
{
    internal static class MetadataToken
    {
        internal static bool IsNullToken(int token)
        {
            return ((token & 0xFFFFFF) == 0);
        }
    }
}
