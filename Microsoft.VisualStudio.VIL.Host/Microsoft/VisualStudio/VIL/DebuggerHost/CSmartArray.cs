/*
 * Keeps an indexable set of native COM interface pointers for managed objects of type T, so they
 * can be handed to native code as a raw pointer array. Assigning an index releases whatever
 * pointer was stored there and stores a new interface pointer for the value, or zero for null.
 * Reading an index wraps the stored pointer back into a managed object. Dispose releases every
 * non-zero pointer and drops the array.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Reflection.Adds;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Debugger.Metadata;

namespace Microsoft.VisualStudio.VIL.DebuggerHost
{
    internal class CSmartArray<T> : IDisposable where T : class
    {
        nint[] m_values;

        public CSmartArray(int len)
        {
            m_values = new nint[len];
        }

        public T this[int i]
        {
            get
            {
                return (T)System.Runtime.InteropServices.Marshal.GetObjectForIUnknown(this.m_values[i]);
            }
            set
            {
                if (this.m_values[i] != IntPtr.Zero)
                    MarshalUtils.XPlatRelease(this.m_values[i]);

                if (value == null)
                    this.m_values[i] = IntPtr.Zero;
                else
                    this.m_values[i] = Marshal.GetComInterfaceForObject(value, typeof(T));

            }
        }

        public void Dispose()
        {
            if (this.m_values != null)
            {
                for (int i = 0; i < this.m_values.Length; i++)
                {
                    if (this.m_values[i] != IntPtr.Zero)
                    {
                        MarshalUtils.XPlatRelease(this.m_values[i]);
                    }
                }
            }
            // After Dispose, RawArray returns null and any indexing throws NullReferenceException.
            this.m_values = null;
        }

        public nint[] RawArray
        {
            get
            {
                return this.m_values;
            }
        }
    }
}
