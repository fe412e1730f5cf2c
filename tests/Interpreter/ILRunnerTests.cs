using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using CmdTests;
using Ilrun;
using LmrHost;
using Xunit;
using Assert = Xunit.Assert;

namespace Tests.Interpreter
{
    /// <summary>
    /// ILRunner runs an exe's Main under the IL interpreter: the program must behave as it does
    /// when the runtime runs it.
    /// </summary>
    public class ILRunnerTests
    {
        private const string SampleProgram = @"
using System;
class Shape { public virtual string Name() { return ""shape""; } public virtual int Area() { return 0; } }
class Rect : Shape {
    int w, h;
    public Rect(int w, int h) { this.w = w; this.h = h; }
    public override string Name() { return ""rect""; }
    public override int Area() { return w * h; }
}
struct Pt { public int X, Y; public override string ToString() { return ""("" + X + "","" + Y + "")""; } }
static class Config { public static int Base; static Config() { Base = 40; Console.WriteLine(""init""); } }
class Program {
    static int Main(string[] args) {
        int sum = 0;
        for (int i = 0; i < 10; i++) sum += i * i;
        Console.WriteLine(""sum="" + sum);
        string joined = """";
        foreach (string a in args) joined += a.ToUpper() + "";"";
        Console.WriteLine(""args={0} n={1}"", joined, args.Length);
        int[] values = new int[] { 5, 3, 9, 1 };
        int max = values[0];
        for (int i = 1; i < values.Length; i++) if (values[i] > max) max = values[i];
        Console.WriteLine(""max="" + max);
        Shape shape = new Rect(3, 4);
        Console.WriteLine(shape.Name() + "" "" + shape.Area());
        Pt p = new Pt(); p.X = 1; p.Y = 2; Pt q = p; q.X += 10;
        Console.WriteLine(p + "" "" + q);
        Console.WriteLine(""base="" + Config.Base);
        var shapes = new System.Collections.Generic.List<Shape> { new Rect(1, 2), new Shape() };
        Func<Shape, int> twice = s => s.Area() * 2;
        foreach (Shape s in shapes) Console.Write(s.Name() + twice(s) + "" "");
        Console.WriteLine();
        try {
            try { throw new InvalidOperationException(""boom""); }
            finally { Console.WriteLine(""finally""); }
        } catch (InvalidOperationException e) { Console.WriteLine(""caught "" + e.Message); }
        double d = 1.5 * 3; long big = 1L << 40;
        Console.WriteLine(d + "" "" + big + "" "" + (char)('a' + 2));
        return Config.Base + args.Length;
    }
}";

        private static readonly Dictionary<string, string> s_compiled = new Dictionary<string, string>();

        /// <summary>
        /// Compiles a C# program to an exe in a temporary folder (once per source).
        /// </summary>
        internal static string Compile(string source)
        {
            lock (s_compiled)
            {
                string path;
                if (s_compiled.TryGetValue(source, out path))
                {
                    return path;
                }
                string dir = Path.Combine(Path.GetTempPath(), "ilrunner-tests-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(dir);
                path = Path.Combine(dir, "program" + s_compiled.Count + ".exe");
                using (var provider = new Microsoft.CSharp.CSharpCodeProvider())
                {
                    var parameters = new CompilerParameters { GenerateExecutable = true, OutputAssembly = path };
                    parameters.ReferencedAssemblies.Add("System.dll");
                    parameters.ReferencedAssemblies.Add("System.Core.dll");
                    CompilerResults results = provider.CompileAssemblyFromSource(parameters, source);
                    Assert.False(results.Errors.HasErrors, results.Errors.Count > 0 ? results.Errors[0].ToString() : "");
                }
                s_compiled.Add(source, path);
                return path;
            }
        }

        private static Slot RunInterpreted(string exe, string[] args, TextWriter output)
        {
            var options = new ILRunner.Options { AssemblyPath = exe, Arguments = args, OutputConsole = output };
            return ILRunner.Program.MainInternal(options);
        }

        [Fact]
        public void AProgramGivesTheSameOutputAndReturnValueAsWhenRunDirectly()
        {
            string exe = Compile(SampleProgram);
            string[] args = { "x", "yz" };

            TextWriter saved = Console.Out;
            var direct = new StringWriter();
            int directResult;
            try
            {
                Console.SetOut(direct);
                directResult = (int)System.Reflection.Assembly.LoadFile(exe).EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                Console.SetOut(saved);
            }

            var interpreted = new StringWriter();
            Slot result = RunInterpreted(exe, args, interpreted);

            Assert.Equal(direct.ToString(), interpreted.ToString());
            Assert.Equal(42, directResult);
            Assert.Equal(directResult, SlotDecoder.GetAsInt32(result));
        }

        /// <summary>
        /// Framework code outside mscorlib, lambdas handed to framework objects' methods, the
        /// MemberInfo getters of a Type, string pointers handed to host code (String.Join over
        /// an interpreted sequence), ValueType.Equals and GetHashCode (a Dictionary keyed by a
        /// struct), Type comparisons on the program's types and an array's IEnumerable&lt;T&gt; run as
        /// they do directly. So do the program's values and objects handed to framework code: an
        /// enum printed, an IEquatable struct as a key, a comparer, combined delegates, iterators
        /// (ToArray, String.Join) yielding 0, a boxed 0 tested for null, arrays handed over as IEnumerable&lt;T&gt;
        /// (to the framework's List&lt;int&gt; and to the interpreted List&lt;C&gt;, which asks the array's ICollection&lt;C&gt;)
        /// and a boxed enum handed to Enum.Equals; arrays the framework made (Array.CreateInstance, one and two
        /// dimensions) are indexed by the program.
        /// </summary>
        [Fact]
        public void FrameworkCallsLambdasReflectionAndStringPointersGiveTheDirectOutput()
        {
            string exe = Compile(@"
using System; using System.Linq; using System.Collections.Generic;
struct S { public int X; public string N; }
class C { }
enum Color { Red, Green, Blue }
struct K : IEquatable<K> { public int A; public bool Equals(K o) { return A == o.A; } public override int GetHashCode() { return A; } }
class ByLen : IComparer<string> { public int Compare(string a, string b) { return a.Length.CompareTo(b.Length); } }
class P {
  static IEnumerable<int> Gen() { yield return 1; yield return 2; }
  static IEnumerable<int> Zeros() { yield return 0; yield return 0; yield return 7; }
  static bool Eq<T>(T a, T b) { return a.Equals(b); }
  static string Set<T>(T v) { if (v != null) return ""set""; return ""null""; }
  static void Main() {
    Console.WriteLine(Color.Blue);
    var k = new Dictionary<K, string>(); k[new K { A = 1 }] = ""x""; k[new K { A = 2 }] = ""y""; Console.WriteLine(k[new K { A = 2 }] + k.Count);
    var words = new List<string> { ""ccc"", ""a"", ""bb"" }; words.Sort(new ByLen()); Console.WriteLine(string.Join("","", words));
    int tot = 0; Action<int> ev = null; ev += x => tot += x; ev += x => tot += 2 * x; ev(5); Console.WriteLine(tot);
    Console.WriteLine(string.Join(""/"", Zeros().ToArray()) + "" "" + string.Join("" "", Zeros()) + "" "" + Set(0));
    var l = new List<int> { 3, 1, 2, 5 };
    Console.WriteLine(l.Max() + "" "" + string.Join("";"", l.GroupBy(i => i % 2).Select(g => g.Key + "":"" + g.Count())));
    l.Sort((p, q) => q.CompareTo(p));
    Console.WriteLine(string.Join("","", l) + "" "" + l.ConvertAll(i => ""v"" + i)[0]);
    Console.WriteLine(typeof(List<int>).Name + "" "" + typeof(P).Name + "" "" + string.Join(""-"", Gen()));
    S s = new S { X = 1, N = ""a"" }; S t = s; t.X = 2;
    Console.WriteLine(s.Equals(new S { X = 1, N = ""a"" }) + "" "" + s.Equals(t) + "" "" + Eq(s, s) + "" "" + (new C().GetType() == typeof(C)) + "" "" + (typeof(C) == typeof(P)));
    foreach (C c in (IEnumerable<C>)new[] { new C() }) Console.WriteLine(c.GetType().Name);
    var d = new Dictionary<S, int>(); d[s] = 1; d[new S { X = 1, N = ""a"" }] = 2; d[t] = 3;
    Console.WriteLine(d.Count + "" "" + d[s] + "" "" + d.ContainsKey(new S { X = 2 }));
    var queue = new Queue<int>(new[] { 4, 6 }); l.AddRange(new[] { 9 }); var cs = new List<C>(); cs.AddRange(new[] { new C(), new C() });
    Console.WriteLine(queue.Count + "" "" + l.Count + "" "" + cs.Count);
    var grid = (int[,])Array.CreateInstance(typeof(int), 2, 3); grid[1, 2] = 5; var v = (int[])Array.CreateInstance(typeof(int), 3); v[1] = 7;
    Console.WriteLine(grid[1, 2] + "" "" + grid.Length + "" "" + v[1] + "" "" + v.Length);
    object boxed = Color.Green; Console.WriteLine(boxed.Equals(Color.Green));
    IList<int> il = new[] { 4, 5 }; Console.WriteLine(il.Count + "" "" + il[1] + "" "" + il.IndexOf(5) + "" "" + il.Contains(6));
} }");
            var interpreted = new StringWriter();
            RunInterpreted(exe, new string[0], interpreted);

            Assert.Equal("Blue\ny2\na,bb,ccc\n15\n0/0/7 0 0 7 set\n5 1:3;0:1\n5,3,2,1 v5\nList`1 P 1-2\nTrue False True True False\nC\n2 2 False\n2 5 2\n5 6 7 3\nTrue\n2 5 1 False\n".Replace("\n", Environment.NewLine), interpreted.ToString());
        }

        /// <summary>
        /// The framework's collections outside mscorlib (HashSet, LinkedList, SortedDictionary,
        /// SortedSet) and a field-like event, whose accessors call Interlocked.CompareExchange&lt;T&gt;
        /// with the field by reference, run as they do directly.
        /// </summary>
        [Fact]
        public void CollectionsOutsideMscorlibAndFieldLikeEventsGiveTheDirectOutput()
        {
            string exe = Compile(@"
using System; using System.Collections.Generic;
class Counter { public event EventHandler Changed; public int Value; public void Add(int n) { Value += n; var h = Changed; if (h != null) h(this, EventArgs.Empty); } }
class P {
  static int Main() {
    var seen = new HashSet<string>();
    foreach (var w in ""to be or not to be"".Split(' ')) if (!seen.Add(w)) Console.WriteLine(""again "" + w);
    var order = new LinkedList<int>(); order.AddLast(2); order.AddFirst(1);
    var byName = new SortedDictionary<string, int> { { ""pear"", 3 }, { ""apple"", 5 } };
    var ranks = new SortedSet<int> { 5, 1, 3, 1 };
    Console.WriteLine(string.Join("","", order) + "" "" + string.Join("","", byName.Keys) + "" "" + string.Join("","", ranks) + "" "" + ranks.Min);
    var c = new Counter(); int calls = 0;
    EventHandler log = (s, e) => Console.WriteLine(""now "" + ((Counter)s).Value);
    c.Changed += log; c.Changed += (s, e) => calls++;
    c.Add(2); c.Changed -= log; c.Add(3);
    return seen.Count * 10 + calls;
  }
}");
            var interpreted = new StringWriter();
            Slot result = RunInterpreted(exe, new string[0], interpreted);

            Assert.Equal("again to\nagain be\n1,2 apple,pear 1,3,5 1\nnow 2\n".Replace("\n", Environment.NewLine), interpreted.ToString());
            Assert.Equal(42, SlotDecoder.GetAsInt32(result));
        }

        /// <summary>
        /// Writers the program makes (StringWriter, StreamWriter, File.CreateText) are held in locals of their own
        /// types, and an array of the program's struct that the framework made takes stores into its elements.
        /// </summary>
        [Fact]
        public void OwnWritersAndFrameworkMadeStructArraysGiveTheDirectOutput()
        {
            string exe = Compile(@"
using System; using System.IO;
struct Cell { public int V; public void Inc() { V++; } }
class P {
  static void Main() {
    var sw = new StringWriter(); sw.Write(""{0}-{1}"", 1, 2); Console.WriteLine(sw.ToString());
    string path = Path.GetTempFileName();
    using (var w = new StreamWriter(path)) w.Write(42);
    var c = File.CreateText(path + "".2""); c.Write(""x""); c.Close();
    Console.WriteLine(File.ReadAllText(path) + File.ReadAllText(path + "".2"")); File.Delete(path); File.Delete(path + "".2"");
    var cells = (Cell[])Array.CreateInstance(typeof(Cell), 2); cells[1].V = 5; cells[1].Inc();
    Console.WriteLine(cells[0].V + "" "" + cells[1].V);
} }");
            var interpreted = new StringWriter();
            RunInterpreted(exe, new string[0], interpreted);

            Assert.Equal("1-2\n42x\n0 6\n".Replace("\n", Environment.NewLine), interpreted.ToString());
        }

        /// <summary>
        /// conv.u8 of an int32 zero-extends it (mcs emits ldc.i4 -2; conv.u8 for 4294967294), an interface call on a
        /// type that inherits the interface lands on its base's explicit implementation, not on its own method of that
        /// name, and an exception thrown in a finally (run on the way out of a throw, or by a leave) is caught around it.
        /// </summary>
        [Fact]
        public void ZeroExtensionsInheritedInterfaceMapsAndThrowingFinallyBlocksGiveTheDirectOutput()
        {
            string exe = Compile(@"
using System;
interface I { string S(); }
class A : I { public virtual string S() { return ""A""; } string I.S() { return ""A.I""; } }
class B : A { public override string S() { return ""B""; } }
class P {
  static int Main(string[] a) {
    long big = 4294967294; uint u = 3000000000u; long sum = u + (uint)(a.Length + 1); I b = new B(); string r = """";
    try { try { throw new ArgumentException(); } finally { throw new FormatException(); } } catch (Exception e) { r = e.GetType().Name; }
    try { try { r += "" ""; } finally { r += ""f""; throw new InvalidOperationException(); } } catch (InvalidOperationException) { r += ""c""; }
    Console.WriteLine(big + "" "" + sum + "" "" + b.S() + "" "" + r);
    return (int)(big >> 32);
  }
}");
            var interpreted = new StringWriter();
            Slot result = RunInterpreted(exe, new string[0], interpreted);

            Assert.Equal("4294967294 3000000001 A.I FormatException fc" + Environment.NewLine, interpreted.ToString());
            Assert.Equal(0, SlotDecoder.GetAsInt32(result));
        }

        /// <summary>
        /// Copies of an array of the program's struct (Array.Copy, List&lt;T&gt;.ToArray, Clone) hold copies of its values
        /// and Array.Reverse reorders it; the program's Console.SetOut redirects its own console, and restoring the
        /// writer it read from Console.Out brings its output back, while the real console stays the runner's.
        /// </summary>
        [Fact]
        public void CopiesOfStructArraysAndARestoredConsoleGiveTheDirectOutput()
        {
            string exe = Compile(@"
using System; using System.Collections.Generic; using System.IO;
struct Cell { public int V; }
class P {
  static string S(Cell[] a) { string r = """"; foreach (var c in a) r += c.V; return r; }
  static int Main() {
    var a = new Cell[3]; a[0].V = 1; a[2].V = 3;
    var b = new Cell[3]; Array.Copy(a, b, 3); b[0].V = 7;
    var l = new List<Cell>(a); var t = l.ToArray(); t[1].V = 8;
    var c = (Cell[])a.Clone(); c[2].V = 9;
    Array.Reverse(a);
    var sw = new StringWriter(); TextWriter o = Console.Out;
    Console.SetOut(sw); Console.WriteLine(""captured "" + S(b) + "" "" + S(t) + "" "" + S(c) + "" "" + l[1].V);
    Console.SetOut(o);
    Console.WriteLine(""sw has ["" + sw.ToString().Trim() + ""] "" + S(a));
    return 3;
} }");
            TextWriter saved = Console.Out;
            var interpreted = new StringWriter();
            Slot result;
            TextWriter after;
            try
            {
                result = RunInterpreted(exe, new string[0], interpreted);
                after = Console.Out;
            }
            finally
            {
                Console.SetOut(saved);
            }

            Assert.Equal("sw has [captured 703 183 109 0] 301" + Environment.NewLine, interpreted.ToString());
            Assert.Equal(3, SlotDecoder.GetAsInt32(result));
            Assert.Same(saved, after);
        }

        /// <summary>
        /// Clones of the program's int arrays (one and two dimensions) are arrays of their type, independent of the
        /// original; Buffer.BlockCopy fills the program's byte array; GroupBy with key, element and result selectors
        /// groups a list of the program's objects.
        /// </summary>
        [Fact]
        public void ClonesBlockCopyAndGroupByWithSelectorsGiveTheDirectOutput()
        {
            string exe = Compile(@"
using System; using System.Collections.Generic; using System.Linq;
class Emp { public string Name; public int Age; }
class P { static int Main() {
  var a = new[] { 1, 2 }; var c = (int[])a.Clone(); c[0] = 9;
  var m = new int[2, 2]; m[1, 1] = 5; var n = (int[,])m.Clone(); n[1, 1] = 8;
  var src = new byte[] { 1, 2, 3, 4 }; var dst = new byte[4]; Buffer.BlockCopy(src, 1, dst, 0, 2);
  var es = new List<Emp> { new Emp { Name = ""Ann"", Age = 30 }, new Emp { Name = ""Bob"", Age = 45 }, new Emp { Name = ""Cid"", Age = 30 } };
  var g = es.GroupBy(e => e.Age, e => e.Name, (age, names) => age + ""="" + string.Join("""", names));
  Console.WriteLine(a[0] + "" "" + c[0] + "" "" + m[1, 1] + "" "" + n[1, 1] + "" "" + string.Join("","", dst) + "" "" + string.Join("" "", g));
  return g.Count();
} }");
            var interpreted = new StringWriter();
            Slot result = RunInterpreted(exe, new string[0], interpreted);

            Assert.Equal("1 9 5 8 2,3,0,0 30=AnnCid 45=Bob" + Environment.NewLine, interpreted.ToString());
            Assert.Equal(2, SlotDecoder.GetAsInt32(result));
        }

        /// <summary>
        /// MakeGenericType takes the program's array of types; a delegate made from an instance method gives its
        /// Target and its Method.
        /// </summary>
        [Fact]
        public void MakeGenericTypeAndADelegatesTargetAndMethodGiveTheDirectOutput()
        {
            string exe = Compile(@"
using System; using System.Collections.Generic;
class Acc { public int T; public void Add(int x) { T += x; } }
class P { static int Main() {
  var acc = new Acc(); Action<int> f = acc.Add; f(2);
  Type t = typeof(List<>).MakeGenericType(typeof(int));
  Console.WriteLine((t == typeof(List<int>)) + "" "" + t.Name + "" "" + (f.Target == acc) + "" "" + f.Method.Name);
  return acc.T;
} }");
            var interpreted = new StringWriter();
            Slot result = RunInterpreted(exe, new string[0], interpreted);

            Assert.Equal("True List`1 True Add" + Environment.NewLine, interpreted.ToString());
            Assert.Equal(2, SlotDecoder.GetAsInt32(result));
        }

        /// <summary>
        /// Generic interfaces reached through their variance: a List&lt;Circle&gt; enumerated as IEnumerable&lt;IShape&gt;,
        /// an IComparer&lt;IShape&gt; called as IComparer&lt;Circle&gt;.
        /// </summary>
        [Fact]
        public void VariantGenericInterfacesGiveTheDirectOutput()
        {
            string exe = Compile(@"
using System; using System.Collections.Generic;
interface IShape { int A { get; } }
class Circle : IShape { public int A { get { return 3; } } }
class ByA : IComparer<IShape> { public int Compare(IShape a, IShape b) { return a.A - b.A + 5; } }
class P { static int Main() {
  IEnumerable<IShape> s = new List<Circle> { new Circle(), new Circle() }; int n = 0; foreach (var x in s) n += x.A;
  IComparer<Circle> c = new ByA();
  Console.WriteLine(""cov "" + n);
  return c.Compare(new Circle(), new Circle());
} }");
            var interpreted = new StringWriter();
            Slot result = RunInterpreted(exe, new string[0], interpreted);

            Assert.Equal("cov 6" + Environment.NewLine, interpreted.ToString());
            Assert.Equal(5, SlotDecoder.GetAsInt32(result));
        }

        /// <summary>
        /// Lambdas reach framework code as elements of an array (Array.IndexOf, Aggregate) and as the results of
        /// other lambdas (Select), and are called from there.
        /// </summary>
        [Fact]
        public void LambdasInArraysAndReturnedByLambdasGiveTheDirectOutput()
        {
            string exe = Compile(@"
using System; using System.Linq;
class P { static int Main() {
  Func<int, int> inc = x => x + 1, dbl = x => x * 2;
  var f = new[] { inc, dbl }.Aggregate((a, b) => x => b(a(x)));
  var fs = new[] { 1, 2 }.Select(i => (Func<int, int>)(x => x + i)).ToList();
  Console.WriteLine(Array.IndexOf(new[] { inc, dbl }, dbl) + "" "" + f(1));
  return fs[1](3);
} }");
            var interpreted = new StringWriter();
            Slot result = RunInterpreted(exe, new string[0], interpreted);

            Assert.Equal("1 4" + Environment.NewLine, interpreted.ToString());
            Assert.Equal(5, SlotDecoder.GetAsInt32(result));
        }

        /// <summary>
        /// Equals between two lambdas, and List&lt;Action&lt;C&gt;&gt;.Remove (as an event's remove accessor does).
        /// </summary>
        [Fact]
        public void EqualsAndRemoveOfLambdasGiveTheDirectOutput()
        {
            string exe = Compile(@"
using System; using System.Collections.Generic;
class C { }
class P { static int Main() {
  Action<C> h1 = c => { }, h2 = c => { }; var hs = new List<Action<C>> { h1, h2 };
  Console.WriteLine(h1.Equals(h2) + "" "" + h2.Equals(h2) + "" "" + hs.Remove(h2));
  return hs.Count;
} }");
            var interpreted = new StringWriter();
            Slot result = RunInterpreted(exe, new string[0], interpreted);

            Assert.Equal("False True True" + Environment.NewLine, interpreted.ToString());
            Assert.Equal(1, SlotDecoder.GetAsInt32(result));
        }

        /// <summary>
        /// Out arguments a framework method fills with a string, a decimal, a DateTime and the program's enum hold those values.
        /// </summary>
        [Fact]
        public void OutArgumentsOfStringsStructsAndEnumsFromFrameworkMethodsGiveTheDirectOutput()
        {
            string exe = Compile(@"
using System; using System.Collections.Generic; using System.Globalization;
enum Days { Mon = 1, Sun = 64 }
class P { static int Main() {
  var d = new Dictionary<int, string> { { 1, ""xy"" } }; string s; d.TryGetValue(1, out s);
  var m = new Dictionary<string, decimal> { { ""a"", 5m } }; decimal v; m.TryGetValue(""a"", out v);
  DateTime t; DateTime.TryParse(""2024-01-02"", CultureInfo.InvariantCulture, DateTimeStyles.None, out t);
  Days e; Enum.TryParse(""sun"", true, out e);
  Console.WriteLine(s + "" "" + v + "" "" + t.Year + "" "" + e);
  return s.Length + (int)e;
} }");
            var interpreted = new StringWriter();
            Slot result = RunInterpreted(exe, new string[0], interpreted);

            Assert.Equal("xy 5 2024 Sun" + Environment.NewLine, interpreted.ToString());
            Assert.Equal(66, SlotDecoder.GetAsInt32(result));
        }

        /// <summary>
        /// A field stored into a copy of a ValueTuple leaves the original as it was; a struct's interface method
        /// called on a box takes its "this" as a value.
        /// </summary>
        [Fact]
        public void AStoreIntoACopiedValueTupleAndAStructsInterfaceMethodOnABoxGiveTheDirectOutput()
        {
            string exe = Compile(@"
using System;
struct V : IComparable<V> { public int X; static int Mul(V a, V b) { return a.X * b.X; } public int CompareTo(V o) { return Mul(this, this) - o.X; } }
class P { static int Main() {
  var pair = (1, ""a""); var copy = pair; copy.Item1 = 2;
  IComparable<V> ic = new V { X = 3 }; int c = ic.CompareTo(new V { X = 1 });
  Console.WriteLine(pair.Item1 + "" "" + copy.Item1 + "" "" + c);
  return c;
} }");
            var interpreted = new StringWriter();
            Slot result = RunInterpreted(exe, new string[0], interpreted);

            Assert.Equal("1 2 8" + Environment.NewLine, interpreted.ToString());
            Assert.Equal(8, SlotDecoder.GetAsInt32(result));
        }

        [Fact]
        public void OutCopiesTheProgramsOutputToAFile()
        {
            string exe = Compile(@"class P { static void Main(string[] a) { System.Console.WriteLine(""hello "" + a[0]); } }");
            string file = Path.Combine(Path.GetDirectoryName(exe), "out.txt");

            TextWriter saved = Console.Out;
            try
            {
                Console.SetOut(new StringWriter());
                ILRunner.Program.Main(new[] { "/out=" + file, exe, "world" });
            }
            finally
            {
                Console.SetOut(saved);
            }

            Assert.Equal("hello world" + Environment.NewLine, File.ReadAllText(file));
        }

        [Fact]
        public void NoArgumentPrintsTheHelp()
        {
            TextWriter saved = Console.Out;
            var output = new StringWriter();
            try
            {
                Console.SetOut(output);
                ILRunner.Program.Main(new string[0]);
            }
            finally
            {
                Console.SetOut(saved);
            }

            Assert.Contains("/out=filename", output.ToString());
        }

        /// <summary>
        /// The runtime's rules raise the runtime's exceptions inside the interpreted program: they
        /// can be caught there, and one left uncaught leaves the interpreter as the program's exception.
        /// </summary>
        [Theory]
        [InlineData("checked { int x = int.MaxValue - a.Length; x += 1; }", "System.OverflowException")]
        [InlineData("int zero = a.Length; System.Console.WriteLine(1 / zero);", "System.DivideByZeroException")]
        [InlineData("string s = a.Length == 0 ? null : \"\"; System.Console.WriteLine(s.Length);", "System.NullReferenceException")]
        [InlineData("int[] v = new int[2]; v[a.Length + 2] = 1;", "System.IndexOutOfRangeException")]
        [InlineData("object[] o = new string[1]; o[0] = a.Length;", "System.ArrayTypeMismatchException")]
        public void TheRuntimesRulesRaiseTheirExceptionInTheProgram(string statement, string exceptionType)
        {
            string exe = Compile("class P { static int Main(string[] a) { try { " + statement + " } catch (" + exceptionType + ") { return 1; } return 0; } }");
            Assert.Equal(1, SlotDecoder.GetAsInt32(RunInterpreted(exe, new string[0], new StringWriter())));

            string uncaught = Compile("class P { static void Main(string[] a) { " + statement + " } }");
            var e = Assert.Throws<InterpreterException>(() => RunInterpreted(uncaught, new string[0], new StringWriter()));
            Assert.Equal(exceptionType, e.ExceptionSlot.GetTypeX().FullName);
        }

        [Fact]
        public void TheInstructionLimitStopsAnEndlessLoop()
        {
            string exe = Compile("class P { static void Main() { int i = 0; while (true) { i++; } } }");
            using (var host = new VirtualHost(ClrVersion.V40, Processor.X86))
            using (var vm = new VirtualMachine(host))
            {
                var main = host.LoadAssemblyFromFile(exe).EntryPoint;
                vm.MaxInstructionCount = 100000;

                Assert.Throws<MaxInstructionCountExceededException>(() => vm.ExecuteMethod(main, new CallArgs()));
            }
        }

        /// <summary>
        /// A struct's size (sizeof) is padded to its largest field's alignment, and its
        /// StructLayout's Pack packs its fields, as the runtime lays them out.
        /// </summary>
        [Fact]
        public void StructSizesArePaddedAndPackedAsTheRuntimeLaysThemOut()
        {
            string exe = Compile(@"
using System.Runtime.InteropServices;
struct A { public long L; public byte B; }
[StructLayout(LayoutKind.Sequential, Pack = 1)] struct B { public byte X; public int Y; }
class P { static void Main() { } }");
            using (var host = new VirtualHost(ClrVersion.V40, Processor.X86))
            {
                var assembly = host.LoadAssemblyFromFile(exe);

                Assert.Equal(16, host.GetSizeOfComplexType(assembly.GetType("A")));
                Assert.Equal(5, host.GetSizeOfComplexType(assembly.GetType("B")));
            }
        }

        /// <summary>
        /// An open nested generic type (List&lt;&gt;.Enumerator) handed to framework code reaches it
        /// as that open type.
        /// </summary>
        [Fact]
        public void AnOpenNestedGenericTypeHandedToTheFrameworkGivesTheDirectOutput()
        {
            string exe = Compile(@"
using System; using System.Collections.Generic;
class P { static void Main() { Console.WriteLine(string.Join("","", new List<Type> { typeof(List<>.Enumerator) })); } }");
            var interpreted = new StringWriter();
            RunInterpreted(exe, new string[0], interpreted);

            Assert.Equal("System.Collections.Generic.List`1+Enumerator[T]" + Environment.NewLine, interpreted.ToString());
        }
    }
}
