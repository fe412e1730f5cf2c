/*
 * Finds which debugger interop interfaces a COM object implements. GetTypeOfVsDebugComObject loads
 * a fixed list of debugger interop assemblies and passes them, with IDebugEvent2 to skip, to
 * GetTypeForComObject, which queries the object's IUnknown for the GUID of every interface type
 * and collects those the object answers.
 */
namespace DebuggerShared
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using Microsoft.VisualStudio.Debugger.Interop;

    internal class VSDebugComObjectRecognizer
    {
        public static List<Type> GetTypeOfVsDebugComObject(object comObject)
        {
            // Assembly.Load throws if any listed assembly cannot be found, so all of them must be
            // present.
            var assembliesToLookIn = new List<Assembly>
            {
                Assembly.Load("Microsoft.VisualStudio.Debugger.InteropA, Version=9.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a"),
                Assembly.Load("Microsoft.VisualStudio.Debugger.Interop.10.0, Version=10.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a"),
                // For some reason the DLL is called Debugger.Interop.10.0
                Assembly.Load("Microsoft.VisualStudio.Debugger.Interop.Internal, Version=11.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a"),
                Assembly.Load("Microsoft.VisualStudio.Debugger.Interop.Internal, Version=12.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a"),
                Assembly.Load("Microsoft.VisualStudio.Debugger.Interop.Internal, Version=14.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a"),
            };

            return GetTypeForComObject(comObject, assembliesToLookIn, typeof(IDebugEvent2));
        }

        private static List<Type> GetTypeForComObject(object comObject, IEnumerable<Assembly> assembliesToLookIn, Type excludeType)
        {
            var typesFound = new List<Type>();

            // This IUnknown pointer holds a reference that is released once all queries finish.
            var un = Marshal.GetIUnknownForObject(comObject);
            foreach (var assembly in assembliesToLookIn)
            {
                foreach (var type in assembly.GetTypes())
                {
                    // Compared by full name, so the excluded interface is skipped in every
                    // assembly that defines it.
                    if (type.FullName == excludeType.FullName)
                    {
                        continue;
                    }

                    var guid = type.GUID;
                    // Only interface types with a nonzero GUID are queried.
                    if (type.IsInterface && guid != Guid.Empty)
                    {
                        IntPtr i;
                        // The returned HRESULT is ignored and a zero pointer signals failure; each
                        // successful query adds a reference, which is released at once.
                        Marshal.QueryInterface(un, ref guid, out i);
                        if (i != IntPtr.Zero)
                        {
                            typesFound.Add(type);
                            Marshal.Release(i);
                        }
                    }
                }
            }

            Marshal.Release(un);
            return typesFound;
        }
    }
}
