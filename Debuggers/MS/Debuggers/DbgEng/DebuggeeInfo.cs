/*
 * Holds the engine client for one debuggee and hands out wrapper objects for advanced, client,
 * control, data-space, register, symbol and system-object access, each created on first use. The
 * constructor stores the client pointer and sets every cached pointer and wrapper to null. Each
 * public property first checks the disposed flag, then builds its wrapper under m_syncLock with a
 * second null check, so threads that read it for the first time at the same moment share one
 * instance. Dispose(true) runs MarshalFinalize and then sets the disposed flag, and from then on
 * every wrapper property throws ObjectDisposedException.
 */
using System;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;

namespace MS.Debuggers.DbgEng
{
    internal partial class DebuggeeInfo : IDisposable
    {
        /// <summary>
        /// Set only by DisposeManaged; once it is true, CheckDisposed and every wrapper property
        /// throw.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Raw engine interface pointers; the constructor sets all of them to null except m_client.
        /// </summary>
        private unsafe IDebugAdvanced2* m_advanced;

        private unsafe IDebugClient5* m_client;

        private unsafe IDebugControl4* m_control;

        private unsafe IDebugDataSpaces4* m_dataSpaces;

        private unsafe IDebugRegisters2* m_registers;

        private unsafe IDebugSymbols3* m_symbols;

        private unsafe IDebugSystemObjects4* m_systemObjects;

        /// <summary>
        /// Cached wrappers, each null until its property first runs; after that, every read returns
        /// the same instance.
        /// </summary>
        private DebugAdvanced m_debugAdvanced;

        private DebugClient m_debugClient;

        private DebugControl m_debugControl;

        private DebugDataSpaces m_debugDataSpaces;

        private DebugRegisters m_debugRegisters;

        private DebugSymbols m_debugSymbols;

        private DebugSystemObjects m_debugSystemObjects;

        /// <summary>
        /// Lock object for the first-time wrapper creation below; it is internal, so other classes
        /// in the assembly can lock on it too.
        /// </summary>
        internal object m_syncLock;

        /// <summary>
        /// Returns the raw client pointer given to the constructor, without checking the disposed
        /// flag.
        /// </summary>
        internal unsafe IDebugClient5 *Client
        {
            get { return this.m_client; }
        }

        /// <summary>
        /// Throws ObjectDisposedException once Dispose(true) has run; otherwise it does nothing.
        /// </summary>
        internal void CheckDisposed()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("DebuggeeInfo");
            }
        }

        internal unsafe DebuggeeInfo(IDebugClient5* debugClient)
        {
            this.m_syncLock = new object();
            // A null client is rejected before it is stored.
            if (null == debugClient)
            {
                throw new ArgumentNullException("debugClient");
            }
            this.m_client = debugClient;
            this.disposed = false;
            // Every other interface pointer and wrapper starts null, and the wrapper properties
            // take null to mean not yet created.
            this.m_advanced = null;
            this.m_control = null;
            this.m_dataSpaces = null;
            this.m_registers = null;
            this.m_symbols = null;
            this.m_systemObjects = null;
            this.m_debugAdvanced = null;
            this.m_debugClient = null;
            this.m_debugControl = null;
            this.m_debugDataSpaces = null;
            this.m_debugRegisters = null;
            this.m_debugSymbols = null;
            this.m_debugSystemObjects = null;
        }

        /// <summary>
        /// MarshalFinalize runs before the flag is set, so the flag is still false while
        /// MarshalFinalize runs.
        /// </summary>
        private void DisposeManaged() { this.MarshalFinalize();
            this.disposed = true;
        }

        public unsafe DebugAdvanced DebugAdvanced
        {
            get
            {
                if (this.disposed)
                {
                    throw new ObjectDisposedException("DebuggeeInfo");
                }
                // Double-checked creation: the unlocked test skips the lock once the wrapper
                // exists, and the test inside the lock stops two threads that both saw null from
                // each building one. DebugAdvanced receives this whole instance, not a single
                // interface pointer.
                if (null == this.m_debugAdvanced)
                {
                    lock (this.m_syncLock)
                    {
                        if (null == this.m_debugAdvanced)
                        {
                            this.m_debugAdvanced = new DebugAdvanced(this);
                        }
                    }
                }
                return this.m_debugAdvanced;
            }
        }

        public unsafe DebugClient DebugClient
        {
            get
            {
                if (this.disposed)
                {
                    throw new ObjectDisposedException("DebuggeeInfo");
                }
                if (null == this.m_debugClient)
                {
                    lock (this.m_syncLock)
                    {
                        if (null == this.m_debugClient)
                        {
                            // Unlike the other wrappers, DebugClient is built from the raw client
                            // pointer stored by the constructor, not from this instance.
                            IDebugClient5* value = this.m_client;
                            this.m_debugClient = new DebugClient(value);
                        }
                    }
                }
                return this.m_debugClient;
            }
        }

        public unsafe DebugControl DebugControl
        {
            get
            {
                if (this.disposed)
                {
                    throw new ObjectDisposedException("DebuggeeInfo");
                }
                if (null == this.m_debugControl)
                {
                    lock (this.m_syncLock)
                    {
                        if (null == this.m_debugControl)
                        {
                            this.m_debugControl = new DebugControl(this);
                        }
                    }
                }
                return this.m_debugControl;
            }
        }

        public unsafe DebugDataSpaces DebugDataSpaces
        {
            get
            {
                if (this.disposed)
                {
                    throw new ObjectDisposedException("DebuggeeInfo");
                }
                if (null == this.m_debugDataSpaces)
                {
                    lock (this.m_syncLock)
                    {
                        if (null == this.m_debugDataSpaces)
                        {
                            // Built from the DataSpaces member rather than from this instance;
                            // DebugSymbols and DebugSystemObjects below follow the same pattern
                            // with Symbols and SystemObjects.
                            this.m_debugDataSpaces = new DebugDataSpaces(this.DataSpaces);
                        }
                    }
                }
                return this.m_debugDataSpaces;
            }
        }

        public unsafe DebugRegisters DebugRegisters
        {
            get
            {
                if (this.disposed)
                {
                    throw new ObjectDisposedException("DebuggeeInfo");
                }
                if (null == this.m_debugRegisters)
                {
                    lock (this.m_syncLock)
                    {
                        if (null == this.m_debugRegisters)
                        {
                            this.m_debugRegisters = new DebugRegisters(this);
                        }
                    }
                }
                return this.m_debugRegisters;
            }
        }

        public unsafe DebugSymbols DebugSymbols
        {
            get
            {
                if (this.disposed)
                {
                    throw new ObjectDisposedException("DebuggeeInfo");
                }
                if (null == this.m_debugSymbols)
                {
                    lock (this.m_syncLock)
                    {
                        if (null == this.m_debugSymbols)
                        {
                            this.m_debugSymbols = new DebugSymbols(this.Symbols);
                        }
                    }
                }
                return this.m_debugSymbols;
            }
        }

        public unsafe DebugSystemObjects DebugSystemObjects
        {
            get
            {
                if (this.disposed)
                {
                    throw new ObjectDisposedException("DebuggeeInfo");
                }
                if (null == this.m_debugSystemObjects)
                {
                    lock (this.m_syncLock)
                    {
                        if (null == this.m_debugSystemObjects)
                        {
                            this.m_debugSystemObjects = new DebugSystemObjects(this.SystemObjects);
                        }
                    }
                }
                return this.m_debugSystemObjects;
            }
        }

        /// <summary>
        /// disposing is true when called from Dispose(); that path runs DisposeManaged, which also sets
        /// the disposed flag. False only calls MarshalFinalize and leaves the flag unchanged.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.DisposeManaged();
            }
            else
            {
                this.MarshalFinalize();
            }
        }

        public void Dispose()
        {
            // Tells the runtime not to finalize this object, because MarshalFinalize has already
            // run on the managed path.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
