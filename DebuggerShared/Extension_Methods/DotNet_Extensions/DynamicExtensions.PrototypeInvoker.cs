/*
 * Builds the invoker for an object by keeping that object in the struct's _this field.
 */
namespace DebuggerShared.Extension_Methods.DotNet_Extensions
{
    public static partial class DynamicExtensions
    {
        public partial struct PrototypeInvoker<TPrototype>
        {
            public PrototypeInvoker(object @this)
            {
                _this = @this;
            }
        }
    }
}
