using System.Globalization;
using System.Linq;
using Ilrun;
using Microsoft.VisualStudio.Debugger.CallStack;
using Microsoft.VisualStudio.Debugger.Clr;
using Microsoft.VisualStudio.Debugger.Evaluation;
using Microsoft.VisualStudio.VIL.DebuggerHost;
using Microsoft.VisualStudio.VIL.VisualStudioHost;
using AssemblyName = Microsoft.VisualStudio.Debugger.Metadata.AssemblyName;
using BindingFlags = Microsoft.VisualStudio.Debugger.Metadata.BindingFlags;
using MethodBase = Microsoft.VisualStudio.Debugger.Metadata.MethodBase;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace SolvaVex.ConcordComponent
{
    /// <summary>
    /// Answers SolvaVex's interpreter's questions to the debug engine for one CLR runtime. Types
    /// map through the runtime's helper; async return frames and return values come from what the
    /// engine holds for the frame and the inspection session.
    /// </summary>
    internal class SolvaVexVilCallback : IVilDebugEngineCallback
    {
        private const int E_FAIL = unchecked((int)0x80004005);

        private readonly SolvaVexVilHelper m_helper;

        public SolvaVexVilCallback(SolvaVexVilHelper helper)
        {
            m_helper = helper;
        }

        /// <summary>
        /// A return-stack frame is on no thread: its method instance is the frame's method with the
        /// type arguments the engine gives for the frame, and its "this" the object the engine's async
        /// stack walk gives as the frame's (when it gives one).
        /// </summary>
        public object GetAsyncReturnStackFrame(DkmStackWalkFrame frame)
        {
            VSGlobalContext context = m_helper.TypeSystem.GlobalContext;
            var address = (DkmClrInstructionAddress)frame.InstructionAddress;
            MethodBase method = m_helper.TypeSystem.ResolveMethod(address.ModuleInstance, address.MethodId.Token);
            using (LocalContextWrapper localContext = context.CreateLocalContext(frame))
            {
                CorType[] typeParameters = (frame.GetClrGenericParameters() ?? new string[0]).Select(name => CorDebugUtility.GetCorTypeForTypeX(ResolveTypeName(localContext.Resolver, name))).ToArray();
                Type declaringType = method.DeclaringType;
                if (declaringType.IsGenericTypeDefinition)
                {
                    Type[] typeArguments = typeParameters.Take(declaringType.GetGenericArguments().Length).Select(t => t.LmrType).ToArray();
                    method = declaringType.MakeGenericType(typeArguments).GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static)
                        .First(m => m.MetadataToken == method.MetadataToken);
                }
                DkmDataAddress thisAddress = frame.AsyncContext?.FrameObject?.Address;
                Slot thisSlot = thisAddress == null ? null : context.CorProcess.GetSlotForHeapObject(thisAddress.Value, localContext.Resolver.AppDomain);
                return new AsyncReturnStackFrame(typeParameters, method, thisSlot);
            }
        }

        /// <summary>
        /// $returnvalue is the last managed return value the engine holds for the session,
        /// $returnvalueN the Nth (as VilEvaluationServices.GetAliases numbers them).
        /// </summary>
        public int GetDebuggerCustomSymbol(string name, DkmInspectionSession inspectionSession, out DkmManagedReturnValueInfo returnValue)
        {
            string index = name.Substring("$returnvalue".Length);
            DkmRawReturnValueContainer[] containers = inspectionSession.GetReturnValueContainers() ?? new DkmRawReturnValueContainer[0];
            DkmRawReturnValueContainer container = index.Length == 0
                ? containers.LastOrDefault(c => c.RawReturnValue is DkmRawManagedReturnValue)
                : containers.ElementAtOrDefault(int.Parse(index, CultureInfo.InvariantCulture) - 1);
            returnValue = (container?.RawReturnValue as DkmRawManagedReturnValue)?.Context.GetReturnValueInfo();
            return returnValue != null ? 0 : E_FAIL;
        }

        public DkmClrType GetDkmClrType(DkmClrAppDomain appDomain, Type type)
        {
            return SolvaVexVilHelper.GetDkmType(appDomain, type);
        }

        /// <summary>
        /// The type an assembly-qualified name names ("Ns.T`1[[Arg, ArgAssembly]], Assembly": the
        /// assembly follows the first comma outside the generic arguments).
        /// </summary>
        private static Type ResolveTypeName(AssemblyResolver resolver, string name)
        {
            int depth = 0, i = 0;
            for (; i < name.Length && (name[i] != ',' || depth > 0); i++)
            {
                depth += name[i] == '[' ? 1 : name[i] == ']' ? -1 : 0;
            }
            return resolver.ResolveAssembly(new AssemblyName(name.Substring(i + 1).Trim()), true).GetType(name.Substring(0, i), true);
        }
    }
}
