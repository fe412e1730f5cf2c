using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;
using System.Reflection.PortableExecutable;
using CmdTests;
using Ilrun;
using LmrHost;
using Xunit;
using Assert = Xunit.Assert;

namespace Tests.VilHosts
{
    /// <summary>
    /// A `,nse` evaluation runs under SolvaVex's interpreter with the VS host's context. That context
    /// and the Concord component can't be loaded here: the debug engine (Concord, ICorDebug) is served
    /// only as a reference assembly, which mono refuses to run. So the path is followed through the
    /// built code's IL: the links that carry a `,nse` evaluation must be there.
    /// </summary>
    public class NoSideEffectsEvaluationTests
    {
        private static readonly string OutDir = AppDomain.CurrentDomain.BaseDirectory;

        [Fact]
        public void NseEvaluationReachesTheInspectionHookRunsNoRealFuncEvalAndExpandsInTheInterpreter()
        {
            const string vil = "Microsoft.VisualStudio.VIL.Host.dll", concord = "SolvaVex.ConcordComponent.dll";

            // Pseudo-variables: the interpreter's host calls reach the inspection hook.
            Assert.Contains("InspectionHook::TryExecuteMethod", Calls(vil, "VSGlobalContext", "TryExecuteMethod"));
            // No real func-eval (whose completion writes the buffered changes) under NoSideEffects.
            Assert.Contains("LocalContextWrapper::get_NoSideEffects", Calls(vil, "VSGlobalContext", "ShouldDoRealFuncEval"));
            Assert.Contains("LocalContextWrapper::set_NoSideEffects", Calls(vil, "LocalContextWrapper", "SetEvalInfo"));
            // Expansion of an interpreter result goes to the interpreter's own methods.
            foreach (var method in new[] { "GetArrayElement", "Dereference", "InstantiateProxyType", "InstantiateResultsViewProxy", "InstantiateDynamicViewProxy" })
            {
                Assert.Contains("SolvaVexClrValue::" + method, Calls(concord, "QueryProcessor", method));
                Assert.Contains("VilEvaluationServices::" + method, Calls(concord, "SolvaVexClrValue", method));
            }
            // Async return frames are made by the engine callback.
            Assert.Contains("AsyncReturnStackFrame::.ctor", Calls(concord, "SolvaVexVilCallback", "GetAsyncReturnStackFrame"));
        }

        /// <summary>
        /// What a `,nse` query reads from the debuggee (ICorDebug, Concord: followed in the built IL).
        /// </summary>
        [Fact]
        public void NseQueriesReadDebuggeeValuesLocalsObjectIdsReturnValuesAndAsyncReturnFrames()
        {
            const string vil = "Microsoft.VisualStudio.VIL.Host.dll", concord = "SolvaVex.ConcordComponent.dll";

            // A value with a home is read from what lies there, not handed back to GetSlotForCorValue.
            List<string> load = Calls(vil, "TargetAddressSlot", "LoadIndirect");
            Assert.Contains("TargetBuffer2::ReadReference", load);
            Assert.Contains("TargetStringSlot::.ctor", load);
            Assert.Contains("TargetObjectSlot2::.ctor", load);
            Assert.Contains("Utility::GetPrimitiveSlotFromBytes", load);
            // The stopped frame's locals come from its ICorDebugILFrame.
            Assert.Contains("CorFrame::TryGetLocalVariable", Calls(vil, "InspectionFrame", "GetLocalVariable"));
            // An emulated static constructor (inside DisableRealFuncEvalHolder) is interpreted: only a real func-eval is refused.
            Assert.DoesNotContain("DisableRealFuncEvalHolder::get_IsRealFuncEvalDisabled", Calls(vil, "LocalContextWrapper", "get_IsFuncEvalEnabled"));
            Assert.Contains("DisableRealFuncEvalHolder::get_IsRealFuncEvalDisabled", Calls(vil, "VSGlobalContext", "ShouldDoRealFuncEval"));
            // The debugger's object ids reach the interpreter before the query runs; $ReturnValue comes from the session's return values.
            Assert.Contains("SolvaVexVilHelper::ImportObjectIds", Calls(concord, "SolvaVexVilQueryProcessor", "Execute"));
            Assert.Contains("DkmInspectionContext::EvaluateExpression", Calls(concord, "SolvaVexVilHelper", "ImportObjectIds"));
            Assert.Contains("DebugAliasManager::CreateObjectId", Calls(vil, "VilEvaluationServices", "AddObjectId"));
            Assert.Contains("DkmInspectionSession::GetReturnValueContainers", Calls(concord, "SolvaVexVilCallback", "GetDebuggerCustomSymbol"));
            // An async return frame's method instance and "this" come from the engine, and the query's frame uses them.
            Assert.Contains("DkmStackWalkFrame::GetClrGenericParameters", Calls(concord, "SolvaVexVilCallback", "GetAsyncReturnStackFrame"));
            Assert.Contains("AsyncReturnStackFrame::get_Method", Calls(vil, "InspectionFrame", ".ctor"));
            Assert.Contains("AsyncReturnStackFrame::get_This", Calls(vil, "InspectionFrame", "GetArgument"));
        }

        /// <summary>
        /// The modules the debug engine reports loaded are queued (Interpreter.OnModuleLoad): a context the
        /// Concord side opens for an evaluation makes them assemblies first, so the debuggee's types resolve.
        /// </summary>
        [Fact]
        public void AnEvaluationsContextProcessesTheModulesLoadedBeforeIt()
        {
            const string vil = "Microsoft.VisualStudio.VIL.Host.dll";

            Assert.Contains("AssemblyResolver::OnModuleLoad", Calls(vil, "GlobalContext", "OnModuleLoad"));
            Assert.Contains("GlobalContext::ProcessPendingModules", Calls(vil, "LocalContextWrapper", ".ctor"));
        }

        /// <summary>
        /// The metadata reader loads a debuggee assembly from its module's whole image: the module's file, or
        /// its bytes in the debuggee (.NET Native modules too, read through the VS host).
        /// </summary>
        [Fact]
        public void ADebuggeeModulesMetadataFileGivesTheReaderTheModulesImage()
        {
            const string vil = "Microsoft.VisualStudio.VIL.Host.dll";

            List<string> image = Calls(vil, "DebuggerMetadataFile", "GetModuleImage");
            Assert.Contains("File::ReadAllBytes", image);
            Assert.Contains("MetadataFile::ReadRva", image);
            Assert.Contains("DebuggerMetadataFile::GetModuleImage", Calls(vil, "DebuggerMetadataFile", "GetImage"));
            Assert.Contains("DebuggerMetadataFile::GetModuleImage", Calls(vil, "DebuggerClrNcMetaDataFile", "GetImage"));
            Assert.Contains("CorProcess::ReadMemory", Calls(vil, "VSGlobalContext", "ReadRvaForClrNcModule"));
        }

        /// <summary>
        /// A query runs over the stopped frame with its locals: the frame holds a = 21, int x = 42 and
        /// string s = "hi", and the query (compiled with the frame method's locals signature) reads
        /// them with ldloc: s.Length + x + a.
        /// </summary>
        [Fact]
        public void AnInspectionQueryReadsTheStoppedFramesLocals()
        {
            using (var host = new VirtualHost(ClrVersion.V40, Processor.X86))
            using (var vm = new VirtualMachine(host))
            {
                var query = host.LoadAssemblyFromFile(EmitQuery()).GetType("Query").GetMethod("Evaluate");
                var stoppedFrame = new BaseFrame(vm, query, new CallArgs(null, Utility.GetSlotForInteger(vm.SlotFactory, 21)));
                stoppedFrame.SetLocalVariable(0, Utility.GetSlotForInteger(vm.SlotFactory, 42));
                stoppedFrame.SetLocalVariable(1, Utility.GetSlotForString(vm.SlotFactory, "hi"));

                Assert.Equal(65, SlotDecoder.GetAsInt32(vm.ExecuteInspectionQuery(query, stoppedFrame)));
            }
        }

        /// <summary>
        /// Query.Evaluate(int a) with locals (int x, string s) it reads but never sets, as the
        /// expression evaluator compiles a query: returns s.Length + x + a.
        /// </summary>
        private static string EmitQuery()
        {
            string dir = Path.Combine(Path.GetTempPath(), "nse-query-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            AssemblyBuilder assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("Query"), AssemblyBuilderAccess.Save, dir);
            TypeBuilder type = assembly.DefineDynamicModule("Query", "Query.dll").DefineType("Query", TypeAttributes.Public);
            ILGenerator il = type.DefineMethod("Evaluate", MethodAttributes.Public | MethodAttributes.Static, typeof(int), new[] { typeof(int) }).GetILGenerator();
            il.DeclareLocal(typeof(int));
            il.DeclareLocal(typeof(string));
            il.Emit(OpCodes.Ldloc_1);
            il.Emit(OpCodes.Callvirt, typeof(string).GetProperty("Length").GetGetMethod());
            il.Emit(OpCodes.Ldloc_0);
            il.Emit(OpCodes.Add);
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Add);
            il.Emit(OpCodes.Ret);
            type.CreateType();
            assembly.Save("Query.dll");
            return Path.Combine(dir, "Query.dll");
        }

        private static readonly Dictionary<short, OperandType> Operands = typeof(OpCodes)
            .GetFields(BindingFlags.Public | BindingFlags.Static)
            .Select(f => (OpCode)f.GetValue(null))
            .ToDictionary(o => o.Value, o => o.OperandType);

        /// <summary>
        /// "Type::Method" of each method called (or constructed) in the named method's bodies.
        /// </summary>
        private static List<string> Calls(string assembly, string typeName, string methodName)
        {
            var calls = new List<string>();
            using (var pe = new PEReader(File.OpenRead(Path.Combine(OutDir, assembly))))
            {
                MetadataReader md = pe.GetMetadataReader();
                foreach (TypeDefinition type in md.TypeDefinitions.Select(md.GetTypeDefinition).Where(t => md.GetString(t.Name) == typeName))
                {
                    foreach (MethodDefinition method in type.GetMethods().Select(md.GetMethodDefinition)
                                 .Where(m => md.GetString(m.Name) == methodName && m.RelativeVirtualAddress != 0))
                    {
                        BlobReader il = pe.GetMethodBody(method.RelativeVirtualAddress).GetILReader();
                        while (il.RemainingBytes > 0)
                        {
                            short code = il.ReadByte();
                            if (code == 0xFE)
                            {
                                code = (short)(0xFE00 | il.ReadByte());
                            }
                            OperandType operand = Operands[code];
                            if (operand == OperandType.InlineMethod)
                            {
                                calls.Add(MethodName(md, MetadataTokens.EntityHandle(il.ReadInt32())));
                            }
                            else if (operand == OperandType.InlineSwitch)
                            {
                                int targets = il.ReadInt32();
                                il.Offset += 4 * targets;
                            }
                            else
                            {
                                il.Offset += operand == OperandType.InlineNone ? 0
                                    : operand == OperandType.ShortInlineBrTarget || operand == OperandType.ShortInlineI || operand == OperandType.ShortInlineVar ? 1
                                    : operand == OperandType.InlineVar ? 2
                                    : operand == OperandType.InlineI8 || operand == OperandType.InlineR ? 8 : 4;
                            }
                        }
                    }
                }
            }
            Assert.True(calls.Count > 0, typeName + "." + methodName + " not found in " + assembly);
            return calls;
        }

        private static string MethodName(MetadataReader md, EntityHandle handle)
        {
            switch (handle.Kind)
            {
                case HandleKind.MethodDefinition:
                    var definition = md.GetMethodDefinition((MethodDefinitionHandle)handle);
                    return md.GetString(md.GetTypeDefinition(definition.GetDeclaringType()).Name) + "::" + md.GetString(definition.Name);
                case HandleKind.MemberReference:
                    var reference = md.GetMemberReference((MemberReferenceHandle)handle);
                    string parent = reference.Parent.Kind == HandleKind.TypeReference
                        ? md.GetString(md.GetTypeReference((TypeReferenceHandle)reference.Parent).Name)
                        : reference.Parent.Kind == HandleKind.TypeDefinition
                            ? md.GetString(md.GetTypeDefinition((TypeDefinitionHandle)reference.Parent).Name)
                            : "";
                    return parent + "::" + md.GetString(reference.Name);
                default:
                    return "";
            }
        }
    }
}
