/*
 * Looks up the C# library registered with the Visual Studio object manager, identified by a fixed
 * GUID, and returns it as IVsSimpleLibrary2.
 */
using System;
using Microsoft.VisualStudio.Shell.Interop;

namespace DebuggerShared.Package
{

    public static class LibraryGetter
    {
        public static readonly Guid CSharpLibrary = new Guid("58f1bad0-2288-45b9-ac3a-d56398f7781d");
        public static readonly Guid VBLibrary     = new Guid("414AC972-9829-4B6A-A8D7-A08152FEB8AA");

        public static IVsSimpleLibrary2 GetCSharpLibrary()
        {
            var objectManager = DebuggerShared.Services.VisualStudioServices.GetService<SVsObjectManager, IVsObjectManager2>();
            IVsLibrary2 library;
            // The GUID is copied to a local because FindLibrary takes it by ref, and a static
            // readonly field cannot be passed by ref outside a static constructor.
            var libraryGuid = CSharpLibrary;
            objectManager.FindLibrary(ref libraryGuid, out library);
            return (IVsSimpleLibrary2)library;
        }
    }
}
