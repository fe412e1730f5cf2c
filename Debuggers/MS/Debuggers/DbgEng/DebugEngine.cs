using System;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace MS.Debuggers.DbgEng
{
    /// <summary>
    /// EventArgs for shimdbgeng debug output
    /// </summary>
    public class DebugOutputEventArgs : EventArgs
    {
        public DebugOutputEventArgs(OutputFlags outputFlags, String output)
        {
            m_outputFlags = outputFlags;
            m_output = output;
        }

        public String Output { get => m_output; }

        public OutputFlags OutputFlags { get => m_outputFlags; }

        private OutputFlags m_outputFlags;
        private String m_output;
    }


    public class DbgProcess
    {
        internal DbgProcess(DebuggeeInfo info, uint processId)
        {
            m_info = info;
            m_processId = processId;
        }
        private DebuggeeInfo m_info;
        /// <summary>
        /// The engine id of that process
        /// </summary>
        uint m_processId;
    }

    public class DbgThread : IDisposable
    {
        internal DbgThread(DebuggeeInfo m_info, uint threadId, uint threadSystemId)
        {
            this.m_info = m_info;
            m_threadId = threadId;
            m_threadSystemId = threadSystemId;
        }


        /// <summary>
        /// The engine id of that thread
        /// </summary>
        public uint ThreadId { get => m_threadId; }

        /// <summary>
        /// The os backend thread id of that thread (like returned by GetCurrentThreadId())
        /// </summary>
        public uint ThreadSystemId { get => m_threadSystemId; }

        /// <summary>
        /// Gets up to the specified number of frames for this thread
        /// </summary>
        /// <param name="maxFrames">maximum number of frames to retrieve</param>
        /// <returns>array of frames for this thread</returns>
        public DbgFrame[] GetStackTrace(uint maxFrames)
        {
            uint currentThreadId = m_threadId;
            if (m_info.DebugSystemObjects.GetCurrentThreadId() != currentThreadId)
            {
                m_info.DebugSystemObjects.SetCurrentThreadId(currentThreadId);    
            }
            return m_info.DebugControl.GetStackTrace(maxFrames);
        }

        /// <summary>
        /// Gets a full stack trace (with up to 1000 frames) for this thread
        /// </summary>
        public DbgFrame[] StackTrace
        {
            get
            {
                return GetStackTrace(1000);  
            }
        }

        private void destructionCode()
        {
        }
        
        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                // There are two use cases for calling Dispose.
                // 1) From the Finalizer. In this case managed objects should not be accessed as their reclaimation, order, or timing of their Finalizer call is indeterminate.
                // 2) If the Client calls Dispose explicitly. In this case it is safe to access managed objects.
                destructionCode();
            }
            else
            { // Not Disposing
              // in our case, only unmanaged resources are cleaned up, which needs to happen at all times.
                destructionCode();
            }
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        private DebuggeeInfo m_info;
        /// <summary>
        /// The engine id
        /// </summary>
        uint m_threadId;
        /// <summary>
        /// system id
        /// </summary>
        uint m_threadSystemId;
    }


    public partial class DebugEngine : IDisposable
    {

        #region DebugEvents
        private void CheckDisposed()
        {
            if (disposed)
            {
                throw new Exception("Debuggee object is disposed");
            }
        }


        internal virtual void OnDebugOutput(OutputFlags outputFlags, String text)
        {
            if (null != m_debugOutput)
            {
                m_debugOutput(this, new DebugOutputEventArgs(outputFlags, text));
            }
        }

        #endregion


        #region crash dump stuff
        // doesnt work with minidump
        public void OpenDumpFile(IntPtr handle)
        {
            m_info.DebugClient.OpenDumpFile(null, (UInt64)handle.ToInt64());
        }

        public void OpenDumpFile(String dumpFilePath)
        {
            m_info.DebugClient.OpenDumpFile(dumpFilePath, 0);
        }

        public static DebugEngine OpenDumpFile(string dumpFilePath, string symbolPath)
        {
            DebugEngine debuggee = new DebugEngine();
            try
            {
                debuggee.m_info.DebugSymbols.SetSymbolPath(symbolPath);
                debuggee.m_info.DebugClient.OpenDumpFile(dumpFilePath, 0);
                debuggee.m_info.DebugControl.WaitForEvent(0);
            }
            catch
            {
                debuggee.Dispose();
                throw;
            }
            return debuggee;
        }

        public String SymbolPath
        {
            get => m_info.DebugSymbols.GetSymbolPath();    
            set => m_info.DebugSymbols.SetSymbolPath(value);    
        }

        public void SymbolPathAppend(String symbolPath)
        {
            m_info.DebugSymbols.AppendSymbolPath(symbolPath);
        }

        public void AddDumpFile(IntPtr handle)
        {
            m_info.DebugClient.AddDumpFileInformation(null, (UInt64)handle.ToInt64());
        }

        public void AddDumpFile(String dumpFilePath)
        {
            m_info.DebugClient.AddDumpFileInformation(dumpFilePath, 0);
        }

        public void WriteDumpFile(
            String path,
            DumpType type,
            DumpFlags flags,
            String comment
        )
        {
            m_info.DebugClient.WriteDumpFile(path, 0, (uint)type, (uint)flags, comment);
        }

        public String GetDumpFile(uint index)
        {
            return m_info.DebugClient.GetDumpFile(index);
        }
        #endregion

        #region process debug life-cycle methods


        /// <summary>
        /// Launch a process to debug
        /// </summary>
        public void CreateProcessW(String commandLine, String initialDirectory)
        {
            m_info.DebugClient.CreateProcessW(commandLine, initialDirectory);
        }

        public void CreateAndAttachProcess(String commandLine, String initialDirectory)
        {
            m_info.DebugClient.CreateProcessAndAttach(commandLine, initialDirectory);
        }

        public void AttachProcess(UInt32 processId, AttachFlags flags)
        {
            m_info.DebugClient.AttachProcess(0, processId, (uint)flags);
        }

        public void DetachCurrentProcess()
        {
            m_info.DebugClient.DetachCurrentProcess();
        }

        public void DetachProcesses()
        {
            m_info.DebugClient.DetachProcesses();
        }

        #endregion

        #region current system debug state access methods

        public UInt32 EventThreadId
        {
            get => m_info.DebugSystemObjects.GetEventThreadId();
        }

        public DbgThread CurrentThread
        {
            get
            {
                uint engineThreadId;
                uint systemThreadId = m_info.DebugSystemObjects.GetCurrentThreadId();
                engineThreadId = m_info.DebugSystemObjects.GetCurrentThreadSystemId();
                return new DbgThread(m_info, systemThreadId, engineThreadId);
            }
        }

        public UInt32 CurrentThreadId
        {
            get => m_info.DebugSystemObjects.GetCurrentThreadId();    
            set => m_info.DebugSystemObjects.SetCurrentThreadId(value);    
        }

        public DbgFrame[] GetEventStackTrace()
        {
            m_info.DebugSymbols.SetScopeFromStoredEvent();
            return m_info.DebugControl.GetStackTrace(1000);
        }

        #endregion

        #region accessing debug data information



        #endregion

        #region specific debuggee object retreival methods

        #endregion

        #region live methods that work on the current active thread

        internal void raise_DebugOutput(object sender, DebugOutputEventArgs args)
        {
            if (null != m_debugOutput)
            {
                m_debugOutput(this, args);
            }
        } 

        #endregion

        #region get debug module and object

        public DbgModule GetModuleByBase(UInt64 moduleBase)
        {
            DbgModule module = new DbgModule(m_info, moduleBase);
            return module;
        }

        public DbgModule GetModuleByName(String name)
        {
            UInt32 index;
            UInt64 moduleBase;
            m_info.DebugSymbols.GetModuleByModuleName(name, out index, out moduleBase);
            DbgModule module = new DbgModule(m_info, moduleBase, index);
            return module;
        }

        public DbgObject GetDbgObject(UInt64 offset, String module, String type)
        {
            UInt64 moduleBase;
            UInt32 typeId, index;
            m_info.DebugSymbols.GetModuleByModuleName(module, out index, out moduleBase);
            typeId = m_info.DebugSymbols.GetTypeId(moduleBase, type);
            DbgObject dbgObject = new DbgObject(m_info, offset, moduleBase, typeId);
            return dbgObject;
        }

        public DbgObject GetDbgObject(UInt64 offset, UInt64 moduleBase, UInt32 typeId)
        {
            DbgObject dbgObject = new DbgObject(m_info, offset, moduleBase, typeId);
            return dbgObject;
        }

        #endregion


        #region accessing const sub objects

        public DebugSymbols DebugSymbols 
        {
            get => m_info.DebugSymbols;    
        }

        public DebugSystemObjects DebugSystemObjects
        {
            get => m_info.DebugSystemObjects;    
        }

        public DebugControl DebugControl
        {
            get => m_info.DebugControl;    
        }

        public DebugDataSpaces DebugDataSpaces
        {
            get => m_info.DebugDataSpaces;    
        }


        public DebugClient DebugClient
        {
            get => m_info.DebugClient;    
        }


        #endregion

        #region methods to control a debuggee with just a debug engine connected

        public DebugStatus GetExecutionStatus()
        {
            CheckDisposed();
            // pass thru
            return m_info.DebugControl.GetExecutionStatus();
        }

        public void Execute(string command)
        {
            CheckDisposed();
            // pass thru
            m_info.DebugControl.Execute(
                DebugOutputControl.ThisClient,
                command,
                DebugExecuteFlags.Default
            );
        }

        public uint ProcessCount
        {
            get => m_info.DebugSystemObjects.GetNumberProcesses();
        }

        public String ProcessExecutableName
        {
            get => m_info.DebugSystemObjects.GetCurrentProcessExecutableName();
        }

        public uint CurrentProcessId
        {
            get => m_info.DebugSystemObjects.GetCurrentProcessId();    
            set => m_info.DebugSystemObjects.SetCurrentProcessId(value);    
        }

        public String ImagePath
        {
            get => m_info.DebugSymbols.GetImagePath();    
            set => m_info.DebugSymbols.SetImagePath(value);    
        }

        public void WaitForEvent(UInt32 timeout)
        {
            m_info.DebugControl.WaitForEvent(timeout);
        }

        public DbgValue Evaluate(string expression)
        {
            return m_info.DebugControl.Evaluate(expression);
        }

        public void GetSymbolInfo(string symbol, out DbgType type, out DbgModule module)
        {
            ulong moduleBase;
            UInt32 typeId;

            m_info.DebugSymbols.GetSymbolType(
                symbol,
                out typeId,
                out moduleBase
                );

            type = new DbgType(m_info, moduleBase, typeId);
            module = new DbgModule(m_info, moduleBase);
        } 

        #endregion


        private DebuggeeInfo m_info;

        #region members needed for dispose implementation
        bool disposed = false;

        #endregion
        /// <summary>
        /// event that handlers are subscribed to
        /// </summary>
        private EventHandler<DebugOutputEventArgs> m_debugOutput;

        #region members to handle output event callback
        unsafe private IDebugOutputCallbacksWide* m_oldOutputCallbacks = null;

        /// <summary>
        /// unchangable once created
        /// </summary>
        unsafe private OutputCallbackWrapper* m_nativeOutCall = null;
        #endregion

        #region dispose pattern implementation
            [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                // There are two use cases for calling Dispose.
                // 1) From the Finalizer. In this case managed objects should not be accessed as their reclaimation, order, or timing of their Finalizer call is indeterminate.
                // 2) If the Client calls Dispose explicitly. In this case it is safe to access managed objects.
                disposeImpl();

            }
            else
            { // Not Disposing
                // in our case, only unmanaged resources are cleaned up, which needs to happen at all times.
                disposeImpl();
            }
        }

        public void Dispose()
        {
            // Internal Dispose method, which allows both Finalization and Client explicit Dispose calls.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion    
    }
}
