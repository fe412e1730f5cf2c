using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using EnvDTE;
using Microsoft.VisualStudio.Shell.Interop;
using DebuggerShared.Services.ErrorNotification;

namespace DebuggerShared.Services
{
    /// <summary>
    /// A disposer for COM interop objects.
    /// Notes on RCW and COM release (from http://msdn.microsoft.com/en-us/library/ms173179.aspx):
    /// "An RCW keeps a reference count on the underlying COM server. Whenever the count reaches zero,
    ///  the RCW releases all of its references on the unmanaged object." Because of that, no need to 
    ///  call Marshal.ReleaseComObject unless you want to release early.
    /// </summary>
    /// <example><code>
    ///       using(ComDisposer _comDisposer = new ComDisposer())
    ///       {
    ///         var imageList = (IVsImageList)serviceProvider.GetService(typeof(SVsImageService));
    ///         _comDisposer.Add(imageList);
    ///         // Once the block ends, all objects will be released.
    ///       }    
    /// </code></example>
    internal class ComDisposer : IDisposable
    {
        readonly List<object> _objectList = new List<object>();

        public void Add(object o)
        {
            _objectList.Add(o);
        }

        public void AddRange(IEnumerable<object> collection)
        {
            _objectList.AddRange(collection);
        }

        public void Remove(object o)
        {
            _objectList.Remove(o);
        }

        void IDisposable.Dispose()
        {
            foreach (var o in _objectList)
            {
                ReleaseComObject(o);
            }

            _objectList.Clear();
            GC.SuppressFinalize(this);
        }

        public static void ReleaseComObject(object o)
        {
            if (o == null || !Marshal.IsComObject(o)) return;
            Marshal.ReleaseComObject(o);
        }
    }
}
