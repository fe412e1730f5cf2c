/*
 * Runs a small program under the interpreter with a host that reports native compilation and
 * supplies a ClrNcHostService. The test checks that the program's RuntimeImports calls were
 * answered by that service's hooks and not by their throwing bodies. Each correct hook adds its
 * own decimal digit to the result.
 */
using CmdTests;
using Ilrun;
using LmrHost;
using Microsoft.VisualStudio.VIL.VisualStudioHost.ClrNc;
using Xunit;
using Assert = Xunit.Assert;

namespace Tests.VilHosts
{
    /// <summary>
    /// A natively compiled (.NET Native) program calls its runtime's exports (System.Runtime.RuntimeImports)
    /// where the CLR has FCalls. When the host says the program is natively compiled, the interpreter
    /// runs the hooks of the host's ClrNcHostService in their place.
    /// </summary>
    public class ClrNcHostServiceTests
    {
        // The exports' bodies throw: only the hooks give the right answers.
        private const string Program = @"
namespace System.Runtime {
    static class RuntimeImports {
        internal static double pow(double x, double y) { throw new System.InvalidOperationException(); }
        internal static object RhMemberwiseClone(object obj) { throw new System.InvalidOperationException(); }
        internal static bool TryArrayCopy(System.Array src, int srcIndex, System.Array dst, int dstIndex, int length) { throw new System.InvalidOperationException(); }
        internal static System.IntPtr RhHandleAlloc(object value, int type) { throw new System.InvalidOperationException(); }
        internal static object RhHandleGet(System.IntPtr handle) { throw new System.InvalidOperationException(); }
    }
}
class Point { public int X; public string Name; }
class P {
    static int Main() {
        int result = (int)System.Runtime.RuntimeImports.pow(2, 10);                   // 1024
        var a = new Point { X = 3, Name = ""a"" };
        var b = (Point)System.Runtime.RuntimeImports.RhMemberwiseClone(a);
        b.X = 5;
        if (b != a && a.X == 3 && b.Name == ""a"") result += 10000;
        int[] src = { 1, 2, 3 };
        int[] dst = new int[5];
        if (System.Runtime.RuntimeImports.TryArrayCopy(src, 0, dst, 1, 3) && dst[0] == 0 && dst[3] == 3) result += 100000;
        System.IntPtr handle = System.Runtime.RuntimeImports.RhHandleAlloc(b, 2);
        if (System.Runtime.RuntimeImports.RhHandleGet(handle) == b) result += 1000000;
        return result;
    }
}";

        /// <summary>
        /// IsClrNativeCompilation answers true, and the same service instance is returned on every
        /// call to GetClrNcHostService.
        /// </summary>
        private class NativeCompiledHost : VirtualHost
        {
            private readonly ClrNcHostService m_service = new ClrNcHostService();

            public NativeCompiledHost()
                : base(ClrVersion.V40, Processor.X86)
            {
            }

            public override bool IsClrNativeCompilation()
            {
                return true;
            }

            public override IClrNcHostService GetClrNcHostService()
            {
                return m_service;
            }
        }

        [Fact]
        public void RuntimeExportsRunAsTheHostsHooks()
        {
            // Compiles the source text into an executable, whose path is loaded into the host
            // below.
            string exe = Interpreter.ILRunnerTests.Compile(Program);

            using (var host = new NativeCompiledHost())
            using (var vm = new VirtualMachine(host))
            {
                Slot result = vm.ExecuteMethod(host.LoadAssemblyFromFile(exe).EntryPoint, new CallArgs());

                // 1111024 = 1024 from pow(2, 10), plus 10000 for the clone, 100000 for the array
                // copy and 1000000 for the handle round trip; a missing or wrong hook leaves out
                // its digit.
                Assert.Equal(1111024, SlotDecoder.GetAsInt32(result));
            }
        }
    }
}
