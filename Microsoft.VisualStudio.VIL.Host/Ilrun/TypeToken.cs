/*
 * Holds a metadata token as an int so GetTypeToken can return it.
 */
namespace Ilrun
{
    internal class TypeToken
    {
        internal int Token { get; set; }
    }
}
