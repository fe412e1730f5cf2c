using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using DebuggerShared.Visualizer.FluentAnalysis;
using GALTEZA;
using GALTEZA.Debugger.Probe.Interception;
using GALTEZA.Debugger.Probe.StaticProxy.Interceptor;
using Xunit;

namespace Tests.Probe {
    /// <summary>
    /// The extension's call into the debuggee: InterceptionHelper loads the woven query assembly,
    /// hands it the probe's interceptor manager and runs the query it returns.
    /// </summary>
    [Collection(nameof(Probe))]
    public class InspectionQueryTests {
        public static FlowGraph BuildSample(int[] items) =>
            EnumerableWrapperExtensions.BuildGraph(() =>
                EnumerableWrapperExtensions.WrapSource(items, new OperatorLambdaMetaData(0, "Source"))
                    .WrapWhere(x => x > 1, new OperatorLambdaMetaData(1, "Where")));

        /// <summary>
        /// Writes an assembly shaped as the woven one: InterceptorManagerProvider.InterceptorManager,
        /// and &lt;&gt;x.&lt;&gt;m0() returning a delegate whose body goes through the manager to
        /// BuildSample.
        /// </summary>
        private static string WriteQueryAssembly(string dir) {
            var name = new AssemblyName("ProbeQuery" + Guid.NewGuid().ToString("N"));
            AssemblyBuilder assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(name, AssemblyBuilderAccess.Save, dir);
            ModuleBuilder module = assembly.DefineDynamicModule(name.Name, name.Name + ".dll");

            TypeBuilder provider = module.DefineType("InterceptorManagerProvider", TypeAttributes.Public | TypeAttributes.Abstract | TypeAttributes.Sealed);
            FieldBuilder manager = provider.DefineField("InterceptorManager", typeof(IDynamicInterceptorManager), FieldAttributes.Public | FieldAttributes.Static);
            provider.CreateType();

            TypeBuilder x = module.DefineType("<>x", TypeAttributes.NotPublic | TypeAttributes.Abstract | TypeAttributes.Sealed);
            MethodBuilder query = x.DefineMethod("Query", MethodAttributes.Private | MethodAttributes.Static, typeof(object), new[] { typeof(int[]) });
            MethodInfo fromHandle = typeof(MethodBase).GetMethod(nameof(MethodBase.GetMethodFromHandle), new[] { typeof(RuntimeMethodHandle) });
            ILGenerator il = query.GetILGenerator();
            il.Emit(OpCodes.Ldsfld, manager);
            il.Emit(OpCodes.Ldnull);
            il.Emit(OpCodes.Ldc_I4_1);
            il.Emit(OpCodes.Callvirt, typeof(IDynamicInterceptorManager).GetMethod(nameof(IDynamicInterceptorManager.Initialize)));
            il.Emit(OpCodes.Ldsfld, manager);
            il.Emit(OpCodes.Ldtoken, query);
            il.Emit(OpCodes.Call, fromHandle);
            il.Emit(OpCodes.Ldtoken, typeof(InspectionQueryTests).GetMethod(nameof(BuildSample)));
            il.Emit(OpCodes.Call, fromHandle);
            il.Emit(OpCodes.Ldc_I4_1);
            il.Emit(OpCodes.Newarr, typeof(object));
            il.Emit(OpCodes.Dup);
            il.Emit(OpCodes.Ldc_I4_0);
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Stelem_Ref);
            il.Emit(OpCodes.Ldnull);
            il.Emit(OpCodes.Callvirt, typeof(IDynamicInterceptorManager).GetMethod(nameof(IDynamicInterceptorManager.Intercept)));
            il.Emit(OpCodes.Ret);

            MethodBuilder m0 = x.DefineMethod("<>m0", MethodAttributes.Private | MethodAttributes.Static, typeof(Func<int[], object>), Type.EmptyTypes);
            il = m0.GetILGenerator();
            il.Emit(OpCodes.Ldnull);
            il.Emit(OpCodes.Ldftn, query);
            il.Emit(OpCodes.Newobj, typeof(Func<int[], object>).GetConstructor(new[] { typeof(object), typeof(IntPtr) }));
            il.Emit(OpCodes.Ret);
            x.CreateType();

            assembly.Save(name.Name + ".dll");
            return Path.Combine(dir, name.Name + ".dll");
        }

        [Fact]
        public void CallInspectionQueryMethodRunsTheWovenQueryThroughTheProbesInterceptor() {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            string woven = WriteQueryAssembly(dir);

            var graph = (FlowGraph)InterceptionHelper.CallInspectionQueryMethod(woven, new object[] { new[] { 3, 1, 2 } }, new Type[0], new Type[0]);
            string path = graph.SerializeToFile();
            try {
                FlowGraphProxy read = FlowGraphProxy.DeserializeFromFile(path);
                Assert.Equal(3, read.Vertices.Count(n => n.OperatorIndex == 0));
                Assert.Equal(2, read.GetResultsCount(1));
            } finally {
                File.Delete(path);
            }
        }
    }
}
