/*
 * Compiles the query source once into a temporary assembly. Each test builds live objects from
 * that assembly by reflection and passes them, with a query type name, to NPRunner.RunPDQInternal
 * through Run. The assertions check the values returned and, in several tests, that the live
 * objects are unchanged afterwards.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using Microsoft.VisualStudio.Vil.NotifyPointInProcHost;
using Xunit;

namespace Tests.VilHosts
{
    /// <summary>
    /// A notify-point query runs in the process being traced: NPRunner loads the query assembly into
    /// its in-process universe and interprets the query method over the live objects of the call
    /// (wrapped as host object slots), returning the values it collects.
    /// </summary>
    public class NotifyPointQueryTests
    {
        /// <summary>
        /// Tests build Node, Pt, Holder, Seg and Order by reflection, so the field names and
        /// constructor signatures here must match those calls.
        /// </summary>
        private const string QuerySource = @"
using System.Collections.Generic;
using System.Linq;
namespace Queries {
    public class Query {
        public object[] EntryQuery(object thisArg, object[] args) {
            string text = (string)thisArg;
            int n = (int)args[0];
            return new object[] { text.Length + n, text.ToUpper(), args.Length };
        }
    }
    public class Node {
        public int Value; public Node Next;
        public Node(int value, Node next) { Value = value; Next = next; }
    }
    public class NodeQuery {
        public object[] EntryQuery(object thisArg, object[] args) {
            int count = 0, sum = 0;
            for (Node n = (Node)thisArg; n != null; n = n.Next) { count++; sum += n.Value; }
            return new object[] { count, sum };
        }
    }
    public struct Pt { public int X, Y; public Pt(int x, int y) { X = x; Y = y; } }
    public class StructArrayQuery { public object[] EntryQuery(object t, object[] a) { var p = (Pt[])t; int s = 0; for (int i = 0; i < p.Length; i++) s += p[i].X * 10 + p[i].Y; return new object[] { s }; } }
    public class GridQuery { public object[] EntryQuery(object t, object[] a) { var p = (Pt[,])t; return new object[] { p[0, 1].X, p[1, 0].Y }; } }
    public class IntListQuery { public object[] EntryQuery(object t, object[] a) { var l = (List<int>)t; int s = 0; foreach (int v in l) s += v; return new object[] { s, l.Count }; } }
    public class Holder { public Pt P; }
    public struct Seg { public Pt A, B; }
    public class NestedQuery { public object[] EntryQuery(object t, object[] a) { var h = (Holder)t; var s = (Seg[])a[0]; h.P.Y = 9; return new object[] { h.P.Y, s[0].B.X }; } }
    public class ListWriteQuery { public object[] EntryQuery(object t, object[] a) { var l = (List<int>)t; l.Add(7); l[0] = 55; return new object[] { l.Count, l[0] }; } }
    public class SortQuery { public object[] EntryQuery(object t, object[] a) { var l = (List<int>)t; var sb = (System.Text.StringBuilder)a[0]; l.Sort(); return new object[] { l[0], l[2], sb.ToString(), sb.Length }; } }
    public class SumQuery { public object[] EntryQuery(object t, object[] a) { return new object[] { ((Pt[])t).Sum(q => q.X) }; } }
    public class Item { public int Price; public string Name; public Item(string n, int p) { Name = n; Price = p; } }
    public class Order { public List<Item> Lines; public System.Func<Item, bool> Filter; public Order(List<Item> l, System.Func<Item, bool> f) { Lines = l; Filter = f; }
        public int Total() { return Lines.Sum(i => i.Price); }
        public static Order Make() { return new Order(new List<Item> { new Item(""apple"", 3), new Item(""bread"", 7), new Item(""avocado"", 2) }, i => i.Name.StartsWith(""a"")); } }
    public class TotalQuery { public object[] EntryQuery(object t, object[] a) { return new object[] { ((Order)t).Total() }; } }
    public class FilterQuery { public object[] EntryQuery(object t, object[] a) { var o = (Order)t; return new object[] { o.Lines.Count(o.Filter), o.Filter(o.Lines[0]) }; } }
    public class IndexQuery { public object[] EntryQuery(object t, object[] a) { var d = (Dictionary<string, Node>)t; return new object[] { d.Count, d[""bob""].Value, d.ContainsKey(""zed"") }; } }
}";

        /// <summary>
        /// Lazy compiles at most once per test run and shares the path among all tests; its default
        /// thread-safe mode makes tests running in parallel wait for that one compile. The GUID in
        /// the directory name keeps concurrent runs from overwriting each other's Queries.dll.
        /// </summary>
        private static readonly Lazy<string> s_queryAssembly = new Lazy<string>(() =>
        {
            string dir = Path.Combine(Path.GetTempPath(), "npquery-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, "Queries.dll");
            using (var provider = new Microsoft.CSharp.CSharpCodeProvider())
            {
                // System.Core.dll is referenced for the LINQ calls (Sum, Count) and System.Func
                // used in the query source.
                CompilerResults results = provider.CompileAssemblyFromSource(new CompilerParameters(new[] { "System.Core.dll" }) { OutputAssembly = path }, QuerySource);
                // A compile error fails the first test that touches the assembly, with the text of
                // the first error as the message.
                Assert.False(results.Errors.HasErrors, results.Errors.Count > 0 ? results.Errors[0].ToString() : "");
            }
            return path;
        });

        private static object[] Run(bool isEntryQuery, object thisArg, object[] args, object retVal, string queryType = "Queries.Query")
        {
            string path = s_queryAssembly.Value;
            // The runner gets both the assembly's directory and its file URI, derived from the one
            // compiled path.
            return NPRunner.RunPDQInternal(queryType, isEntryQuery, thisArg, args, retVal,
                Path.GetDirectoryName(path), new Uri(path).AbsoluteUri);
        }

        [Fact]
        public void EntryQuery_IsInterpretedOverTheCallsObjects()
        {
            // "unused" is never read but still counts in args.Length: 3 + 4 = 7, "abc" upper-cased
            // is "ABC", and two arguments give 2.
            object[] results = Run(true, "abc", new object[] { 4, "unused" }, null);

            Assert.Equal(new object[] { 7, "ABC", 2 }, results);
        }

        [Fact]
        public void LiveObjects_AreReadThroughTheirFields()
        {
            // Objects of the traced program reach the query as host object slots over the real objects.
            System.Type nodeType = System.Reflection.Assembly.LoadFrom(s_queryAssembly.Value).GetType("Queries.Node");
            object list = null;
            // Each new node is prepended, so the chain handed over is 3 -> 4 -> 5; NodeQuery
            // counts 3 nodes summing to 12.
            foreach (int value in new[] { 5, 4, 3 })
            {
                list = Activator.CreateInstance(nodeType, value, list);
            }

            object[] results = Run(true, list, new object[0], null, "Queries.NodeQuery");

            Assert.Equal(new object[] { 3, 12 }, results);
        }

        [Fact]
        public void LiveCollections_AreReadByIndexAndEnumerator()
        {
            // A live struct array (ldelema), a multi-dimensional one (its Address method), List<int> (its struct enumerator) and Dictionary (indexer) reach the query unchanged.
            System.Reflection.Assembly queries = System.Reflection.Assembly.LoadFrom(s_queryAssembly.Value);
            // Pt is only known at run time, so the arrays and the dictionary are built by
            // reflection from the loaded assembly.
            Array points = Array.CreateInstance(queries.GetType("Queries.Pt"), 2);
            points.SetValue(Activator.CreateInstance(points.GetType().GetElementType(), 1, 2), 0);
            points.SetValue(Activator.CreateInstance(points.GetType().GetElementType(), 3, 4), 1);
            var ints = new System.Collections.Generic.List<int> { 1, 2, 3 };
            System.Type nodeType = queries.GetType("Queries.Node");
            // MakeGenericType yields Dictionary<string, Node>, and the non-generic IDictionary
            // view gives an indexer without naming Node at compile time.
            var map = (System.Collections.IDictionary)Activator.CreateInstance(typeof(System.Collections.Generic.Dictionary<,>).MakeGenericType(typeof(string), nodeType));
            map["bob"] = Activator.CreateInstance(nodeType, 7, null);

            // 1*10+2 + 3*10+4 = 12 + 34 = 46.
            Assert.Equal(new object[] { 46 }, Run(true, points, new object[0], null, "Queries.StructArrayQuery"));
            Array grid = Array.CreateInstance(queries.GetType("Queries.Pt"), 2, 2);
            grid.SetValue(Activator.CreateInstance(queries.GetType("Queries.Pt"), 5, 6), 0, 1);
            grid.SetValue(Activator.CreateInstance(queries.GetType("Queries.Pt"), 7, 8), 1, 0);
            // grid[0,1] is (5,6), so X is 5; grid[1,0] is (7,8), so Y is 8; the other cells stay
            // default.
            Assert.Equal(new object[] { 5, 8 }, Run(true, grid, new object[0], null, "Queries.GridQuery"));
            Assert.Equal(new object[] { 6, 3 }, Run(true, ints, new object[0], null, "Queries.IntListQuery"));
            // The map has one entry, bob's node has Value 7, and "zed" is absent.
            Assert.Equal(new object[] { 1, 7, false }, Run(true, map, new object[0], null, "Queries.IndexQuery"));
            // These asserts confirm that the live list, the array elements and the dictionary are
            // as they were before the queries ran.
            Assert.Equal(new[] { 1, 2, 3 }, ints);
            System.Reflection.FieldInfo x = points.GetType().GetElementType().GetField("X");
            Assert.Equal(new object[] { 1, 3 }, new[] { x.GetValue(points.GetValue(0)), x.GetValue(points.GetValue(1)) });
            Assert.Single(map);
        }

        [Fact]
        public void LiveObjects_KeepTheQuerysWritesOutOfTheProgram()
        {
            // A struct in a live object's field or array element is read through its address (ldflda); a query's writes (List.Sort too) stay in the interpreter,
            // where the query sees them; a live StringBuilder's characters reach host code through pinned pointers.
            System.Reflection.Assembly queries = System.Reflection.Assembly.LoadFrom(s_queryAssembly.Value);
            System.Type pt = queries.GetType("Queries.Pt"), seg = queries.GetType("Queries.Seg");
            object holder = Activator.CreateInstance(queries.GetType("Queries.Holder"));
            // Holder is a class, so FieldInfo.SetValue stores a copy of the boxed Pt (1,2) into
            // its P field.
            holder.GetType().GetField("P").SetValue(holder, Activator.CreateInstance(pt, 1, 2));
            Array segs = Array.CreateInstance(seg, 1);
            object s0 = Activator.CreateInstance(seg);
            // B is set on the boxed Seg before it is copied into the array; set after SetValue,
            // the array element's B would stay default.
            seg.GetField("B").SetValue(s0, Activator.CreateInstance(pt, 5, 6));
            segs.SetValue(s0, 0);
            var ints = new System.Collections.Generic.List<int> { 1, 2, 3 };

            // The query writes 9 into h.P.Y and reads it back, and reads s[0].B.X as 5.
            Assert.Equal(new object[] { 9, 5 }, Run(true, holder, new object[] { segs }, null, "Queries.NestedQuery"));
            // Inside the query the list gains 7 and its first item becomes 55, so Count is 4 and
            // l[0] is 55.
            Assert.Equal(new object[] { 4, 55 }, Run(true, ints, new object[0], null, "Queries.ListWriteQuery"));
            // The live holder's P.Y is still 2 despite the query's write of 9.
            Assert.Equal(2, pt.GetField("Y").GetValue(holder.GetType().GetField("P").GetValue(holder)));
            Assert.Equal(new[] { 1, 2, 3 }, ints);
            var unsorted = new System.Collections.Generic.List<int> { 3, 1, 2 };
            // Sorting [3,1,2] inside the query gives l[0] = 1 and l[2] = 3; the StringBuilder
            // yields "ab" with Length 2.
            Assert.Equal(new object[] { 1, 3, "ab", 2 }, Run(true, unsorted, new object[] { new System.Text.StringBuilder("ab") }, null, "Queries.SortQuery"));
            Assert.Equal(new[] { 3, 1, 2 }, unsorted);
        }

        [Fact]
        public void LiveStructArray_AnswersItsGenericInterfaces()
        {
            // Enumerable.Sum over a live array of the program's struct asks the array's IEnumerable<Pt>, which the interpreter answers.
            System.Type pt = System.Reflection.Assembly.LoadFrom(s_queryAssembly.Value).GetType("Queries.Pt");
            Array points = Array.CreateInstance(pt, 2);
            points.SetValue(Activator.CreateInstance(pt, 1, 2), 0);
            points.SetValue(Activator.CreateInstance(pt, 3, 4), 1);

            // Sum of X over (1,2) and (3,4) is 1 + 3 = 4.
            Assert.Equal(new object[] { 4 }, Run(true, points, new object[0], null, "Queries.SumQuery"));
        }

        [Fact]
        public void LiveDelegatesOverTheProgramsTypes_AreCalled()
        {
            // The program ran Total (its lambda's cache now holds a real delegate) and made Filter: the query calls both as the program would.
            System.Type order = System.Reflection.Assembly.LoadFrom(s_queryAssembly.Value).GetType("Queries.Order");
            // Make builds apple 3, bread 7 and avocado 2, with a filter on names starting with
            // "a"; the filter is kept so its identity can be checked afterwards.
            object live = order.GetMethod("Make").Invoke(null, null), filter = order.GetField("Filter").GetValue(live);
            // 3 + 7 + 2 = 12, computed natively before the query runs.
            Assert.Equal(12, order.GetMethod("Total").Invoke(live, null));

            Assert.Equal(new object[] { 12 }, Run(true, live, new object[0], null, "Queries.TotalQuery"));
            // apple and avocado pass the filter, giving 2, and the first line, apple, gives true.
            Assert.Equal(new object[] { 2, true }, Run(true, live, new object[0], null, "Queries.FilterQuery"));
            // The query's calls neither add nor drop lines, and Filter still holds the same
            // delegate object.
            Assert.Equal(3, ((System.Collections.IList)order.GetField("Lines").GetValue(live)).Count);
            Assert.Same(filter, order.GetField("Filter").GetValue(live));
        }

        [Fact]
        public void UnknownQueryType_FailsTheQuery()
        {
            // An unknown type name returns a one-element marker array instead of throwing.
            object[] results = Run(true, null, new object[0], null, "Queries.Missing");

            Assert.Equal(new object[] { "|FAILEDQUERY|" }, results);
        }
    }
}
