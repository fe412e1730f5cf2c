/*
 * Produces a Base32 string from the given number of random bytes.
 */
namespace DebuggerShared.Services.License.Infra
{
    public interface ISecureRandom
    {
        string GetBase32String(int entropyBytes);
    }
}
