/*
 * Declares the interop contracts between the interpreter and the debugger. The COM interfaces,
 * each with a fixed GUID and an IUnknown-based vtable, cover the legacy expression evaluator's
 * binder, its callback, symbol search and visualizer loading. Two managed interfaces extend or sit
 * beside them with debug engine (Concord) types. Through these the managed side gets debuggee
 * frames, modules and threads, runs function evaluations, and reports source locations and
 * messages.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Debugger.Interop;

using Debugger = Microsoft.VisualStudio.Debugger;

using Microsoft.VisualStudio.VIL.DebuggerHost;


namespace Microsoft.VisualStudio.VIL.VisualStudioHost
{
    /// <summary>
    /// With InterfaceIsIUnknown the members map to vtable slots in declaration order after the
    /// IUnknown methods, so reordering, inserting or removing a member here shifts every later slot
    /// and calls the wrong native method.
    /// </summary>
    [ComVisible(true)]
    [Guid("9DB3E3B8-84F5-488e-93EB-B3CE3E33EDAB")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDebugBinderDirect
    {
        /// <summary>
        /// PreserveSig hands back the native HRESULT as the int result instead of throwing, so
        /// callers must check for negative values themselves.
        /// </summary>
        [PreserveSig]
        int GetCORDBFrame([MarshalAs(UnmanagedType.IUnknown)] out object ppFrame);

        [PreserveSig]
        int GetCORDBModule([In] Guid guid, uint appDomainID, [MarshalAs(UnmanagedType.IUnknown)] out object ppModule);

        [PreserveSig]
        int GetDebugProperty(out IDebugProperty2 ppProperty);

        /// <summary>
        /// The address is passed as a raw pointer, so this method can only be called from unsafe
        /// code with a pinned or stack-allocated DEBUG_ADDRESS.
        /// </summary>
        [PreserveSig]
        unsafe int GetMemoryContext([In] Microsoft.VisualStudio.Debugger.Interop.DEBUG_ADDRESS* pda, ulong dwConstant, out IDebugMemoryContext2 ppMemCxt);

        [PreserveSig]
        int GetAlias([MarshalAs(UnmanagedType.IUnknown)] object pCorValue, out IDebugAlias ppAlias);

        [PreserveSig]
        int IsUserData([In] ref Microsoft.VisualStudio.Debugger.Interop.DEBUG_ADDRESS pda, out int pfUser);

        [PreserveSig]
        int CanDoFuncEval([In] ref Microsoft.VisualStudio.Debugger.Interop.DEBUG_ADDRESS pda);

        [PreserveSig]
        int ContinueForFuncEval([MarshalAs(UnmanagedType.IUnknown)] object pCorEval, uint dwEvalFlags, uint dwTimeout);

        [PreserveSig]
        int CreateIDebugObject([In] IntPtr pCorDebugValue, [MarshalAs(UnmanagedType.Interface)] out IDebugObject ppObject);

        [PreserveSig]
        int IsInSQLCLRMode(out int pfSQLCLRMode);

        [PreserveSig]
        int IsInEmbeddedClrMode(out int pfEmbeddedClrMode);
    }

    [ComVisible(true)]
    [Guid("00ca5803-6adc-49b3-adcb-a2b538b5665e" /* IDebugBinderDirect100 */)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDebugBinderDirect100
    {
        [PreserveSig]
        int GetErrorMessage(int hrError, [MarshalAs(UnmanagedType.BStr)] out string pbstrError);

        [PreserveSig]
        int IsDump(out bool isDump);
    }

    [ComVisible(true)]
    [Guid("33d5025e-cdac-4ea9-af40-c50a10418995" /* IDebugBinderInterpCallback */)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDebugBinderInterpCallback
    {
        /// <summary>
        /// Without PreserveSig, a failing HRESULT from this method (and from GetCORDBThread and
        /// WrapPropertyProxyEESide below) surfaces as a COMException, and there is no int result to
        /// check.
        /// </summary>
        void SendMessageToOutputWindow([MarshalAs(UnmanagedType.BStr)] string message);

        [PreserveSig]
        int GetSourceLocation([In, MarshalAs(UnmanagedType.IUnknown)] object pRealFunction, uint dwILOffset,
            [MarshalAs(UnmanagedType.BStr)] out string fileName, out uint lineNumber, out uint columnNumber);
        void GetCORDBThread([MarshalAs(UnmanagedType.IUnknown)] out object thread);
        void WrapPropertyProxyEESide(object proxyIn, out object proxyOut);

        // Get the path of the metadata for the given module.  This might be a local file path or
        // more exotic like an HTTP URL
        [PreserveSig]
        int GetMetadataLocationForModule([In, MarshalAs(UnmanagedType.IUnknown)] object/*ICorDebugModule*/ pCorModule, [MarshalAs(UnmanagedType.BStr)] out string pbstrPath);

        // Get the metadata fetching status for the given module
        [PreserveSig]
        int GetMetadataStatusForModule([In, MarshalAs(UnmanagedType.IUnknown)] object/*ICorDebugModule*/ pCorModule, out METADATA_STATUS pMetadataStatus);

        [PreserveSig]
        int EvaluateNativeExpression([In, MarshalAs(UnmanagedType.BStr)] string bstrExprText, uint dwFlags, int dwTimeout, out IDebugProperty2 ppResult);
    }

    /// <summary>
    /// Has no ComVisible or Guid attribute, so it is a managed interface that inherits the COM
    /// callback's members and adds debug engine (Concord) objects: the inspection session, app
    /// domain, frame and work list.
    /// </summary>
    public interface IDebugBinderInterpCallback2 : IDebugBinderInterpCallback
    {
        bool ShouldPassThroughToEE { get; }
        IVILAsyncReturnStackFrame AsyncReturnStackFrame { get; }
        Debugger.Evaluation.DkmInspectionSession InspectionSession { get; }
        Debugger.Clr.DkmClrAppDomain AppDomain { get; }
        Debugger.CallStack.DkmStackWalkFrame Frame { get; }


        Microsoft.VisualStudio.Debugger.DkmWorkList WorkList { get; }

        /// <summary>
        /// This overload takes the engine's DkmThread and DkmFuncEvalFlags in place of the raw uint
        /// eval flags of IDebugBinderDirect.ContinueForFuncEval.
        /// </summary>
        int ContinueForFuncEval(Debugger.DkmThread thread, Debugger.Evaluation.DkmFuncEvalFlags funcEvalFlags, object pCorEval, uint timeout);

        ICorDebugFunction GetFunctionForFakeFrame();
    };

    [ComVisible(true)]
    [Guid("F96F4D16-E799-492d-B33D-2325E63D4135")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDebugComPlusSymbolSearchInfo
    {
        [PreserveSig]
        int GetLastSymbolSearchInfo(int ulAppDomainID, Guid guidModule, [MarshalAs(UnmanagedType.BStr)] out string pbstrPath, out int phrHRESULT);
        [PreserveSig]
        int GetSymbolSearchInfoCount(int ulAppDomainID, Guid guidModule, out int pCount);
        [PreserveSig]
        int GetSymbolSearchInfo(int ulAppDomainID, Guid guidModule, int ulSearchInfo, out int pulSearchInfo, IntPtr prgSearchInfo);
        /// <summary>
        /// The metadata import and the module are passed as raw IntPtr interface pointers, so the
        /// marshaler does no reference counting for them.
        /// </summary>
        [PreserveSig]
        int LoadSymbolsWithoutPDB(int ulAppDomainID, Guid guidModule, ulong baseAddress, IntPtr pUnkMetadataImport, IntPtr pUnkCorDebugModule, [MarshalAs(UnmanagedType.BStr)] string bstrModule);
    }

    [ComVisible(true)]
    [Guid("F853F548-BFE7-4bb4-9BDC-D5ACFC10FA71")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDebugBinder120A
    {
        /// <summary>
        /// SizeParamIndex = 2 names ByteCount, the third parameter, as the array's element count
        /// for the marshaler.
        /// </summary>
        [PreserveSig]
        int LoadVisualizerAssembly(uint AppDomainID, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2), In] byte[] Bytes, uint ByteCount);
    }

    /// <summary>
    /// Has no COM attributes; GetPropertyForValue takes a Concord DkmManagedReturnValueInfo
    /// alongside the COM symbol provider, address and binder objects.
    /// </summary>
    public interface IDebugExpressionEvaluatorInterp120
    {
        int GetPropertyForValue(Microsoft.VisualStudio.Debugger.Interop.IDebugSymbolProvider pSymbolProvider, Microsoft.VisualStudio.Debugger.Interop.IDebugAddress pAddress, Microsoft.VisualStudio.Debugger.Interop.IDebugBinder pBinder,
            Debugger.Clr.DkmManagedReturnValueInfo returnValueInfo,
            string pName, string pFullName, uint dwEvalFlags, uint dwTimeout, out IDebugProperty2 ppProperty);

        int GetMethodProperty120(Microsoft.VisualStudio.Debugger.Interop.IDebugSymbolProvider pSymbolProvider, Microsoft.VisualStudio.Debugger.Interop.IDebugAddress pAddress, Microsoft.VisualStudio.Debugger.Interop.IDebugBinder pBinder, int fIncludeHiddenLocals, uint dwEvalFlags, out IDebugProperty2 ppProperty);
    }
}
