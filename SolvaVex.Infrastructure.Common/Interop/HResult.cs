namespace SolvaVex.Infrastructure.Common.Interop
{
    /// <summary>
    /// COM result codes: negative values are failures, zero and positive ones (S_OK, S_FALSE) succeed.
    /// </summary>
    public static class HResult
    {
        public static bool Succeeded(this int hResult)
        {
            return hResult >= 0;
        }

        public static bool Failed(int hResult)
        {
            return hResult < 0;
        }
    }
}
