using System.Collections.Generic;
using DebuggerShared.Extension_Methods.Helpers.JsonSerializedDebugValues;
using Xunit;

namespace Tests.WatchTree
{
    /// <summary>
    /// The debugger names a collection's items through its debugger type proxy; the serialiser evaluates
    /// the item in the debuggee through the collection cast to its type.
    /// </summary>
    public class CollectionProxyExpressionTests
    {
        private const string ProxiedItem = "(new System.Collections.Generic.Mscorlib_CollectionDebugView<int>(customer.Orders)).Items[0]";

        [Fact]
        public void TheDebuggeeEvaluatesAProxiedItemThroughItsCollectionCastToItsType()
        {
            var hierarchy = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("customer", "Shop.Customer"),
                new KeyValuePair<string, string>("customer.Orders", "System.Collections.Generic.List<int>"),
                new KeyValuePair<string, string>(ProxiedItem, "int")
            };

            Assert.Equal("((System.Collections.Generic.List<int>)customer.Orders)[0]",
                DebugCollectionProxyNameConverter.GetProxtWithCastedCollection(hierarchy));
        }

        [Fact]
        public void AProxiedCollectionOfUnknownTypeIsUsedUncast()
        {
            var hierarchy = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>(ProxiedItem, "int") };

            Assert.Equal("customer.Orders[0]", DebugCollectionProxyNameConverter.GetProxtWithCastedCollection(hierarchy));
        }
    }
}
