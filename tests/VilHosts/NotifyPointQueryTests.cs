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
        private const string QuerySource = @"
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
}";

        private static readonly Lazy<string> s_queryAssembly = new Lazy<string>(() =>
        {
            string dir = Path.Combine(Path.GetTempPath(), "npquery-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, "Queries.dll");
            using (var provider = new Microsoft.CSharp.CSharpCodeProvider())
            {
                CompilerResults results = provider.CompileAssemblyFromSource(new CompilerParameters { OutputAssembly = path }, QuerySource);
                Assert.False(results.Errors.HasErrors, results.Errors.Count > 0 ? results.Errors[0].ToString() : "");
            }
            return path;
        });

        private static object[] Run(bool isEntryQuery, object thisArg, object[] args, object retVal, string queryType = "Queries.Query")
        {
            string path = s_queryAssembly.Value;
            return NPRunner.RunPDQInternal(queryType, isEntryQuery, thisArg, args, retVal,
                Path.GetDirectoryName(path), new Uri(path).AbsoluteUri);
        }

        [Fact]
        public void EntryQuery_IsInterpretedOverTheCallsObjects()
        {
            object[] results = Run(true, "abc", new object[] { 4, "unused" }, null);

            Assert.Equal(new object[] { 7, "ABC", 2 }, results);
        }

        [Fact]
        public void LiveObjects_AreReadThroughTheirFields()
        {
            // Objects of the traced program reach the query as host object slots over the real objects.
            System.Type nodeType = System.Reflection.Assembly.LoadFrom(s_queryAssembly.Value).GetType("Queries.Node");
            object list = null;
            foreach (int value in new[] { 5, 4, 3 })
            {
                list = Activator.CreateInstance(nodeType, value, list);
            }

            object[] results = Run(true, list, new object[0], null, "Queries.NodeQuery");

            Assert.Equal(new object[] { 3, 12 }, results);
        }

        [Fact]
        public void UnknownQueryType_FailsTheQuery()
        {
            object[] results = Run(true, null, new object[0], null, "Queries.Missing");

            Assert.Equal(new object[] { "|FAILEDQUERY|" }, results);
        }
    }
}
