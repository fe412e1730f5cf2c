/*
 * Drives the debuggee serializer the way the operation's evaluation does. The pipe and signal
 * names are read by reflection from a SerializeObjectGraphOperation, and PropertyNameCollector and
 * SkipPropertyRequestSender hold the other ends while SerializeToJsonFile writes to a temp file.
 * The file is then loaded through SolvaVexJsonTextReader into a JObject, and the tokens are
 * checked. The nested classes are fixtures: Customer covers field kinds, nesting, nulls and
 * collections, while Slow and Slower drive the skip request and the timeout. Two further tests
 * check the AsDynamic view's RealObject and its indexing.
 */
extern alias shim;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using DebuggerShared.Helpers.JsonSerializedDebugValues;
using Newtonsoft.Json.Linq;
using Xunit;
using ShimSerializer = shim::DebuggerShim.SerializeIntoJson.Serializer;
using ShimDynamicUtil = shim::DebuggerShim.DynamicUtil;

namespace Tests.Shim
{
    /// <summary>
    /// The debuggee's serializer (DebuggerShim) called as SerializeObjectGraphOperation's evaluation calls it, with
    /// DebuggerShared's own ends of the pipes (PropertyNameCollector, SkipPropertyRequestSender) and DebuggerShared's reader
    /// (SolvaVexJsonTextReader). JsonDebugPropertyConverter builds JsonDebugProperty, whose WPF glyph mono can't
    /// load, so the file is read into JSON tokens and checked for the forms the converter reads.
    /// </summary>
    public class ShimSerializerTests
    {
        /// <summary>
        /// Mixes public and private fields, a null member, nested objects, a list holding a null
        /// and a dictionary, so each form the reader handles appears once.
        /// </summary>
        private class Customer
        {
            public string Name = "Ada";
            private int _secret = 42;
            public object Nothing = null;
            /// <summary>
            /// Home to Country to Capital is three levels below Customer. At depth 3, Capital is
            /// written with $HasMembers but without its City.
            /// </summary>
            public Address Home { get; } = new Address { City = "London", Country = new Country { Name = "UK", Capital = new Address { City = "London" } } };
            /// <summary>
            /// The null element checks that a null list entry is written as a JSON null inside
            /// $values.
            /// </summary>
            public List<Order> Orders { get; } = new List<Order> { new Order { Product = "Engine", Price = 1.5m }, null };
            /// <summary>
            /// The dictionary is checked as $values entries with Key and Value.
            /// </summary>
            public Dictionary<string, int> Scores { get; } = new Dictionary<string, int> { ["maths"] = 10 };
        }

        private class Address
        {
            public string City;
            public Country Country;
        }

        private class Country
        {
            public string Name;
            public Address Capital { get; set; }
        }

        private class Order
        {
            public string Product;
            public decimal Price { get; set; }
        }

        /// <summary>
        /// Hangs never returns, so the serialization can only finish if the skip request takes that
        /// getter off.
        /// </summary>
        private class Slow
        {
            public int First { get { return 1; } }
            public int Hangs { get { Thread.Sleep(Timeout.Infinite); return 2; } }
            public int After { get { return 3; } }
        }

        /// <summary>
        /// Each getter takes 300 ms, longer than the 200 ms timeout the test passes, so the run
        /// must stop before all three are written.
        /// </summary>
        private class Slower
        {
            public int A { get { Thread.Sleep(300); return 1; } }
            public int B { get { Thread.Sleep(300); return 2; } }
            public int C { get { Thread.Sleep(300); return 3; } }
        }

        [Fact]
        public void TheGraphIsReadBackToTheSameNamesAndValuesWithThePropertyNamesArrivingOverThePipe()
        {
            var path = Path.GetTempFileName();
            var operation = new SerializeObjectGraphOperation("customer", path, 3, false, 30000, false, true);
            var names = new List<string>();
            // names is locked both here and in the wait below, since the handler and the test may
            // run on different threads.
            operation.CurrentMessageChanged += (sender, args) =>
            {
                lock (names) names.Add(operation.LastSeenProperty);
            };

            string result;
            // Both pipe ends stay open until the expected names have arrived, and are disposed
            // before the file is read.
            using (new PropertyNameCollector(Name(operation, "_pipeName"), operation))
            using (new SkipPropertyRequestSender(Name(operation, "_skipSignalName"), operation))
            {
                result = Serialize(operation, path, new Customer(), 3, 30000);
                // Property names arrive over the pipe and can lag behind Serialize's return. The
                // test waits up to 5 s for both names.
                Assert.True(SpinWait.SpinUntil(() =>
                {
                    lock (names) return names.Contains("Tests.Shim.ShimSerializerTests.Customer.Orders") && names.Contains("Tests.Shim.ShimSerializerTests.Order.Price");
                }, 5000));
            }

            // A null result means the serializer returned no status string, unlike the timeout
            // string checked in the next test.
            Assert.Null(result);
            var customer = Read(path, operation);
            Assert.Equal("Tests.Shim.ShimSerializerTests.Customer", (string)customer["$type"]);
            Assert.Equal("Ada", (string)customer["Name"]);
            // The private field is written too.
            Assert.Equal(42, (int)customer["_secret"]);
            Assert.Equal(JTokenType.Null, customer["Nothing"].Type);
            Assert.Equal("London", (string)customer["Home"]["City"]);
            Assert.Equal("UK", (string)customer["Home"]["Country"]["Name"]);
            var capital = customer["Home"]["Country"]["Capital"];
            Assert.True((bool)capital["$HasMembers"]);
            Assert.Null(capital["City"]);
            // The list's type is written in C# generic syntax, and its items sit under $values.
            Assert.Equal("System.Collections.Generic.List<Tests.Shim.ShimSerializerTests.Order>", (string)customer["Orders"]["$type"]);
            var orders = (JArray)customer["Orders"]["$values"];
            Assert.Equal("Engine", (string)orders[0]["Product"]);
            Assert.Equal(1.5m, (decimal)orders[0]["Price"]);
            Assert.Equal(JTokenType.Null, orders[1].Type);
            var score = customer["Scores"]["$values"].Single();
            Assert.Equal("maths", (string)score["Key"]);
            Assert.Equal(10, (int)score["Value"]);
            File.Delete(path);
        }

        [Fact]
        public void APropertyTheDebuggerSkipsIsLeftAndTheTimeoutIsReported()
        {
            var path = Path.GetTempFileName();
            // Depth 1 is enough here because only the object's own getters are read.
            var operation = new SerializeObjectGraphOperation("slow", path, 1, false, 30000, false, true);
            operation.CurrentMessageChanged += (sender, args) =>
            {
                // When the hanging getter's name arrives, the skip request is sent so the
                // serializer can move on to After.
                if (operation.LastSeenProperty == "Tests.Shim.ShimSerializerTests.Slow.Hangs")
                {
                    operation.SkipCurrentProperty();
                }
            };

            string result;
            using (new PropertyNameCollector(Name(operation, "_pipeName"), operation))
            using (new SkipPropertyRequestSender(Name(operation, "_skipSignalName"), operation))
            {
                // Serializing Slow must return null, since skipping counts as success. Its file is
                // read before the next call overwrites it.
                Assert.Null(Serialize(operation, path, new Slow(), 1, 30000));
                var slow = Read(path, operation);
                Assert.Equal(1, (int)slow["First"]);
                Assert.Null(slow["Hangs"]);
                Assert.Equal(3, (int)slow["After"]);

                // Runs inside the using block so the pipes are still open. The 200 ms timeout is
                // passed on to the shim.
                result = Serialize(operation, path, new Slower(), 1, 200);
            }

            Assert.Equal("OZ_SERIALIZATION_REACHED_TIMEOUT", result);
            var slower = Read(path, operation);
            // Even after a timeout, the file still loads as an object with its $type, and C is
            // absent.
            Assert.NotNull(slower["$type"]);
            Assert.Null(slower["C"]);
            File.Delete(path);
        }

        /// <summary>
        /// The form SerializeObjectGraphOperation gives the names of an anonymous object's members, when
        /// FastObjectFetcher fetches them again: the C# binder reads RealObject on the AsDynamic view.
        /// </summary>
        [Fact]
        public void TheAsDynamicViewGivesTheObjectBackAsRealObject()
        {
            var x = new { Name = "Ada" };

            // The dynamic view hands back the very same instance, not a copy.
            Assert.Same(x, ((dynamic)ShimDynamicUtil.AsDynamic(x)).RealObject);
        }

        /// <summary>
        /// A depth-cut element of a list under an anonymous object's member, fetched again:
        /// "(DebuggerShim.DynamicUtil.AsDynamic(holder.Info).Tags)[1]" with SerializeObjectGraphOperation's ".RealObject".
        /// </summary>
        [Fact]
        public void TheAsDynamicViewIndexesTheObjectItWraps()
        {
            var holder = new { Info = new { Tags = new List<string> { "a", "b" } } };

            // Indexing the dynamic view yields another view, whose RealObject is the element at
            // that index.
            Assert.Equal("b", (ShimDynamicUtil.AsDynamic(holder.Info).Tags)[1].RealObject);
        }

        /// <summary>
        /// Passes the operation's own cancellation, pipe and skip names, so the shim talks to the
        /// listeners opened by the test.
        /// </summary>
        private static string Serialize(SerializeObjectGraphOperation operation, string path, object graph, int depth, int timeout)
        {
            return ShimSerializer.SerializeToJsonFile(path, graph, depth, Name(operation, "_cancellationSignalName"), Name(operation, "_pipeName"),
                Name(operation, "_skipSignalName"), timeout, false, true, true);
        }

        private static JObject Read(string path, SerializeObjectGraphOperation operation)
        {
            using (var reader = new StreamReader(path))
            {
                // The reader is given the operation's CancellationRequested, as the operation
                // reads its file.
                return JObject.Load(new SolvaVexJsonTextReader(reader, operation.CancellationRequested));
            }
        }

        /// <summary>
        /// The names of the signals and pipes the operation hands to the debuggee in its evaluation.
        /// </summary>
        internal static string Name(SerializeObjectGraphOperation operation, string field)
        {
            // Reads a private instance field. If the field is renamed, GetField returns null and
            // this line throws.
            return (string)typeof(SerializeObjectGraphOperation).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(operation);
        }
    }
}
