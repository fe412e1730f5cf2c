/*
 * Collects disposable objects so a group can be released together: Add appends each one to a list,
 * and Dispose calls Dispose on every collected item in the order it was added.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reflection.Adds;
using Microsoft.VisualStudio.Debugger.Metadata;

namespace Microsoft.VisualStudio.VIL.DebuggerHost
{
    internal class CDisposableArray : IDisposable
    {
        List<IDisposable> m_disposables = new List<IDisposable>();

        public void Add(IDisposable disposable)
        {
            m_disposables.Add(disposable);
        }

        public void Dispose()
        {
            foreach (IDisposable disposable in m_disposables)
            {
                disposable.Dispose();
            }
        }
    }
}
