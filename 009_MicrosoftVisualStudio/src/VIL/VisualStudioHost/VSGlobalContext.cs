using System;
using Microsoft.VisualStudio.Debugger.CallStack;
using Microsoft.VisualStudio.Debugger.Clr;
using Microsoft.VisualStudio.VIL.DebuggerHost;

namespace Microsoft.VisualStudio.VIL.VisualStudioHost
{
    /// <summary>
    /// The interpreter's context for one CLR runtime of a debuggee that the debug engine (Concord)
    /// stopped: the process comes from the runtime instance, and evaluations run in contexts made
    /// for the engine's app domains and stack frames.
    /// </summary>
    internal class VSGlobalContext : GlobalContext
    {
        private readonly DkmClrRuntimeInstance m_runtimeInstance;
        private readonly InterpreterOptions m_interpreterOptions;
        private readonly IVilDebugEngineCallback m_engineCallback;
        private readonly DebugAliasManager m_debugAliasManager;

        internal VSGlobalContext(DkmClrRuntimeInstance runtimeInstance, InterpreterOptions options, IVilDebugEngineCallback callback)
            : base(new CorProcess(runtimeInstance.GetCorProcess()), new Options())
        {
            m_runtimeInstance = runtimeInstance;
            m_interpreterOptions = options;
            m_engineCallback = callback;
            m_debugAliasManager = new DebugAliasManager(this);
        }

        public DkmClrRuntimeInstance RuntimeInstance
        {
            get { return m_runtimeInstance; }
        }

        internal InterpreterOptions InterpreterOptions
        {
            get { return m_interpreterOptions; }
        }

        internal IVilDebugEngineCallback EngineCallback
        {
            get { return m_engineCallback; }
        }

        internal DebugAliasManager DebugAliasManager
        {
            get { return m_debugAliasManager; }
        }

        /// <summary>
        /// A dump has no live part: nothing can run in it.
        /// </summary>
        public override bool IsMinidumpDebugging
        {
            get { return m_runtimeInstance.Process.LivePart == null; }
        }

        /// <summary>
        /// The context an evaluation in the app domain runs in (no thread, no frame).
        /// </summary>
        internal LocalContextWrapper CreateLocalContext(DkmClrAppDomain appDomain)
        {
            return new LocalContextWrapper(this, GetResolver(appDomain), null, null, appDomain);
        }

        /// <summary>
        /// The context an evaluation in the stack frame runs in: its app domain, its thread and the
        /// debuggee's frame it stands for.
        /// </summary>
        internal LocalContextWrapper CreateLocalContext(DkmStackWalkFrame frame)
        {
            DkmClrAppDomain appDomain = VSHostUtilities.GetAppDomain(frame);
            CorThread thread = new CorThread(m_runtimeInstance.GetCorThread(frame.Thread), CorProcess);
            return new LocalContextWrapper(this, GetResolver(appDomain), thread, FindCorFrame(thread, frame), appDomain);
        }

        /// <summary>
        /// The innermost context, as the engine's side made it.
        /// </summary>
        internal LocalContextWrapper GetVSLocalContext()
        {
            return (LocalContextWrapper)GetLocalContext();
        }

        private AssemblyResolver GetResolver(DkmClrAppDomain appDomain)
        {
            return GetVirtualAppDomain(VSHostUtilities.GetCorAppDomain(this, appDomain)).AssemblyResolver;
        }

        /// <summary>
        /// The debuggee's frame of a stack walk frame: on the frame's thread, the frame of the same
        /// method whose stack range holds the walk frame's base.
        /// </summary>
        private CorFrame FindCorFrame(CorThread thread, DkmStackWalkFrame frame)
        {
            var address = frame.InstructionAddress as DkmClrInstructionAddress;
            if (address == null)
            {
                return null;
            }
            Microsoft.VisualStudio.CorDebugInterop.ICorDebugChainEnum chains;
            thread.RawThread.EnumerateChains(out chains);
            var chain = new ICorDebugChain[1];
            uint fetched;
            while (chains.Next(1, chain, out fetched) == 0 && fetched == 1)
            {
                Microsoft.VisualStudio.CorDebugInterop.ICorDebugFrameEnum frames;
                chain[0].EnumerateFrames(out frames);
                var corFrame = new ICorDebugFrame[1];
                while (frames.Next(1, corFrame, out fetched) == 0 && fetched == 1)
                {
                    ulong start, end;
                    uint token;
                    corFrame[0].GetStackRange(out start, out end);
                    corFrame[0].GetFunctionToken(out token);
                    if ((int)token == address.MethodId.Token && frame.FrameBase >= start && frame.FrameBase <= end)
                    {
                        return new CorFrame(corFrame[0], CorProcess);
                    }
                }
            }
            return null;
        }
    }
}
