/*
 * Declares the raw COM vtable contract for the calls a debugger host makes on a managed symbol
 * provider. Every method returns its HRESULT as an int and hands results back through out
 * parameters, so a caller must check the returned code before trusting any out value. Module-level
 * calls name a module by an app-domain ID together with a module GUID, and this pair recurs across
 * the load, query, update and unload methods. Address-level queries take an IDebugAddress instead
 * and carry no module key.
 */
using Microsoft.VisualStudio.Debugger.Interop;
using Microsoft.VisualStudio.Debugger.InteropEE;
using Microsoft.VisualStudio.OLE.Interop;
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;

namespace Microsoft.VisualStudio.Debugger.InteropEE
{
    /// <summary>
    /// ComImport with this Guid makes the runtime use it as the IID in QueryInterface, so changing
    /// it stops the cast from binding. InterfaceIsIUnknown means only IUnknown's three slots come
    /// before these methods. Declaration order is the vtable slot order, so inserting, removing or
    /// reordering a method shifts every later slot and sends calls to the wrong native entry.
    /// </summary>
    [ComImport, Guid("29D97D99-2C50-4855-BC74-B3E372DDD602"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDebugComPlusSymbolProvider2 : IDebugComPlusSymbolProvider, IDebugSymbolProvider
    {
        /// <summary>
        /// The new modifier redeclares the base member so it still occupies its slot in this
        /// interface's own vtable. PreserveSig hands the HRESULT back as the return value instead
        /// of turning failures into exceptions.
        /// </summary>
        [PreserveSig]
        new int Initialize([In, MarshalAs(UnmanagedType.Interface)] IDebugEngineSymbolProviderServices pServices);

        [PreserveSig]
        new int Uninitialize();

        /// <summary>
        /// The container field comes back only through the out parameter, and it is meaningful only
        /// when the returned HRESULT reports success.
        /// </summary>
        [PreserveSig]
        int GetContainerField([In, MarshalAs(UnmanagedType.Interface)] IDebugAddress pAddress, [MarshalAs(UnmanagedType.Interface)] out IDebugContainerField ppContainerField);

        [PreserveSig]
        int GetField(
            [In, MarshalAs(UnmanagedType.Interface)] IDebugAddress pAddress,
            [In, MarshalAs(UnmanagedType.Interface)] IDebugAddress pAddressCur,
            [MarshalAs(UnmanagedType.Interface)] out IDebugField ppField);

        /// <summary>
        /// fStatmentOnly crosses as a 32-bit BOOL, so any nonzero value means true. The begin and
        /// end address enumerators are returned together from one call.
        /// </summary>
        [PreserveSig]
        int GetAddressesFromPosition(
            [In, MarshalAs(UnmanagedType.Interface)] IDebugDocumentPosition2 pDocPos,
            [In] int fStatmentOnly,
            [MarshalAs(UnmanagedType.Interface)] out IEnumDebugAddresses ppEnumBegAddresses,
            [MarshalAs(UnmanagedType.Interface)] out IEnumDebugAddresses ppEnumEndAddresses);

        [PreserveSig]
        int GetAddressesFromContext(
            [In, MarshalAs(UnmanagedType.Interface)] IDebugDocumentContext2 pDocContext,
            [In] int fStatmentOnly,
            [MarshalAs(UnmanagedType.Interface)] out IEnumDebugAddresses ppEnumBegAddresses,
            [MarshalAs(UnmanagedType.Interface)] out IEnumDebugAddresses ppEnumEndAddresses);

        /// <summary>
        /// This is the reverse of GetAddressesFromContext, mapping a code address back to a
        /// document context.
        /// </summary>
        [PreserveSig]
        int GetContextFromAddress(
            [In, MarshalAs(UnmanagedType.Interface)] IDebugAddress pAddress,
            [MarshalAs(UnmanagedType.Interface)] out IDebugDocumentContext2 ppDocContext);

        [PreserveSig]
        int GetLanguage(
            [In, MarshalAs(UnmanagedType.Interface)] IDebugAddress pAddress,
            out Guid pguidLanguage,
            out Guid pguidLanguageVendor);

        [PreserveSig]
        int GetGlobalContainer([MarshalAs(UnmanagedType.Interface)] out IDebugContainerField pField);

        /// <summary>
        /// NAME_MATCH is passed by value as an enum, and pszFullName is marshaled as a
        /// null-terminated UTF-16 string.
        /// </summary>
        [PreserveSig]
        int GetMethodFieldsByName(
            [In, MarshalAs(UnmanagedType.LPWStr)] string pszFullName,
            [In] NAME_MATCH nameMatch,
            [MarshalAs(UnmanagedType.Interface)] out IEnumDebugFields ppEnum);

        [PreserveSig]
        int GetClassTypeByName(
            [In, MarshalAs(UnmanagedType.LPWStr)] string pszClassName,
            [In] NAME_MATCH nameMatch,
            [MarshalAs(UnmanagedType.Interface)] out IDebugClassField ppField);

        [PreserveSig]
        int GetNamespacesUsedAtAddress(
            [In, MarshalAs(UnmanagedType.Interface)] IDebugAddress pAddress,
            [MarshalAs(UnmanagedType.Interface)] out IEnumDebugFields ppEnum);

        [PreserveSig]
        int GetTypeByName(
            [In, MarshalAs(UnmanagedType.LPWStr)] string pszClassName,
            [In] NAME_MATCH nameMatch,
            [MarshalAs(UnmanagedType.Interface)] out IDebugField ppField);

        [PreserveSig]
        int GetNextAddress(
            [In, MarshalAs(UnmanagedType.Interface)] IDebugAddress pAddress,
            [In] int fStatmentOnly,
            [MarshalAs(UnmanagedType.Interface)] out IDebugAddress ppAddress);

        /// <summary>
        /// The module and search-path names are marshaled as BSTRs. pUnkMetadataImport crosses as a
        /// bare IUnknown, so the provider must query it for whatever metadata interface it needs.
        /// </summary>
        [PreserveSig]
        int LoadSymbols(
            [In] uint ulAppDomainID,
            [In] Guid guidModule,
            [In] ulong baseAddress,
            [In, MarshalAs(UnmanagedType.IUnknown)] object pUnkMetadataImport,
            [In, MarshalAs(UnmanagedType.BStr)] string bstrModuleName,
            [In, MarshalAs(UnmanagedType.BStr)] string bstrSymSearchPath);

        /// <summary>
        /// The module is named by the same app-domain ID and module GUID pair that LoadSymbols
        /// takes.
        /// </summary>
        [PreserveSig]
        int UnloadSymbols(
            [In] uint ulAppDomainID,
            [In] Guid guidModule);

        [PreserveSig]
        int GetEntryPoint(
            [In] uint ulAppDomainID,
            [In] Guid guidModule,
            [MarshalAs(UnmanagedType.Interface)] out IDebugAddress ppAddress);

        [PreserveSig]
        int GetTypeFromAddress(
            [In, MarshalAs(UnmanagedType.Interface)] IDebugAddress pAddress,
            [MarshalAs(UnmanagedType.Interface)] out IDebugField ppField);

        /// <summary>
        /// The update arrives as a COM IStream rather than a managed stream, so the provider reads
        /// it through IStream calls.
        /// </summary>
        [PreserveSig]
        int UpdateSymbols(
            [In] uint ulAppDomainID,
            [In] Guid guidModule,
            [In, MarshalAs(UnmanagedType.Interface)] IStream pUpdateStream);

        [PreserveSig]
        int CreateTypeFromPrimitive(
            [In] uint dwPrimType,
            [In, MarshalAs(UnmanagedType.Interface)] IDebugAddress pAddress,
            [MarshalAs(UnmanagedType.Interface)] out IDebugField ppType);

        [PreserveSig]
        int GetFunctionLineOffset(
            [In, MarshalAs(UnmanagedType.Interface)] IDebugAddress pAddress,
            [In] uint dwLine,
            [MarshalAs(UnmanagedType.Interface)] out IDebugAddress ppNewAddress);

        [PreserveSig]
        int GetAddressesInModuleFromPosition(
            [In] uint ulAppDomainID,
            [In] Guid guidModule,
            [In, MarshalAs(UnmanagedType.Interface)] IDebugDocumentPosition2 pDocPos,
            [In] int fStatmentOnly,
            [MarshalAs(UnmanagedType.Interface)] out IEnumDebugAddresses ppEnumBegAddresses,
            [MarshalAs(UnmanagedType.Interface)] out IEnumDebugAddresses ppEnumEndAddresses);

        /// <summary>
        /// SizeParamIndex counts from zero, so it points at dwSigLength and ties pSig's length to
        /// it; the two must agree. For example, a 12-byte signature is passed as a 12-element array
        /// with dwSigLength set to 12.
        /// </summary>
        [PreserveSig]
        int GetArrayTypeFromAddress(
            [In, MarshalAs(UnmanagedType.Interface)] IDebugAddress pAddress,
            [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] byte[] pSig,
            [In] uint dwSigLength,
            [MarshalAs(UnmanagedType.Interface)] out IDebugField ppField);

        /// <summary>
        /// SizeParamIndex = 4 points at cBuffer, so the caller allocates buffer with cBuffer bytes
        /// and the provider fills it in place. pcBuffer reports a byte count separately from the
        /// capacity that was passed in.
        /// </summary>
        [PreserveSig]
        int GetSymAttribute(
            [In] uint ulAppDomainID,
            [In] Guid guidModule,
            [In] int tokParent,
            [In, MarshalAs(UnmanagedType.LPWStr)] string pstrName,
            [In] uint cBuffer,
            out uint pcBuffer,
            [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 4)] byte[] buffer);

        [PreserveSig]
        int ReplaceSymbols(
            [In] uint ulAppDomainID,
            [In] Guid guidModule,
            [In, MarshalAs(UnmanagedType.Interface)] IStream pStream);

        /// <summary>
        /// There is no out parameter, so the whole answer travels in the returned int and must be
        /// read from the HRESULT code itself.
        /// </summary>
        [PreserveSig]
        int AreSymbolsLoaded(
            [In] uint ulAppDomainID,
            [In] Guid guidModule);

        [PreserveSig]
        int LoadSymbolsFromStream(
            [In] uint ulAppDomainID,
            [In] Guid guidModule,
            [In] ulong baseAddress,
            [In, MarshalAs(UnmanagedType.IUnknown)] object pUnkMetadataImport,
            [In, MarshalAs(UnmanagedType.Interface)] IStream pStream);

        /// <summary>
        /// The reader comes back as a plain IUnknown object, and the caller must cast it to the
        /// symbol-reader interface it expects.
        /// </summary>
        [PreserveSig]
        int GetSymUnmanagedReader(
            [In] uint ulAppDomainID,
            [In] Guid guidModule,
            [MarshalAs(UnmanagedType.IUnknown)] out object ppSymUnmanagedReader);

        [PreserveSig]
        int GetAttributedClassesinModule(
            [In] uint ulAppDomainID,
            [In] Guid guidModule,
            [In, MarshalAs(UnmanagedType.LPWStr)] string pstrAttribute,
            [MarshalAs(UnmanagedType.Interface)] out IEnumDebugFields ppEnum);

        [PreserveSig]
        int GetAttributedClassesForLanguage(
            [In] Guid guidLanguage,
            [In, MarshalAs(UnmanagedType.LPWStr)] string pstrAttribute,
            [MarshalAs(UnmanagedType.Interface)] out IEnumDebugFields ppEnum);

        /// <summary>
        /// As with AreSymbolsLoaded, the answer is carried only by the returned code.
        /// </summary>
        [PreserveSig]
        int IsHiddenCode(
            [In, MarshalAs(UnmanagedType.Interface)] IDebugAddress pAddress);

        [PreserveSig]
        int IsFunctionDeleted(
            [In, MarshalAs(UnmanagedType.Interface)] IDebugAddress pAddress);

        /// <summary>
        /// The out BSTR is copied into a managed string, and the marshaler frees the native BSTR
        /// afterwards.
        /// </summary>
        [PreserveSig]
        int GetNameFromToken(
            [In, MarshalAs(UnmanagedType.IUnknown)] object pMetadataImport,
            [In] uint dwToken,
            [MarshalAs(UnmanagedType.BStr)] out string pbstrName);

        [PreserveSig]
        int IsFunctionStale(
            [In, MarshalAs(UnmanagedType.Interface)] IDebugAddress pAddress);

        /// <summary>
        /// SizeParamIndex = 2 points at cMethods, so exactly cMethods tokens are read from
        /// rgMethodTokens. The layout is returned as an IStream for the caller to read.
        /// </summary>
        [PreserveSig]
        int GetLocalVariablelayout(
            [In] uint ulAppDomainID,
            [In] Guid guidModule,
            [In] uint cMethods,
            [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] int[] rgMethodTokens,
            [MarshalAs(UnmanagedType.Interface)] out IStream pStreamLayout);

        [PreserveSig]
        int GetAssemblyName(
            [In] uint ulAppDomainID,
            [In] Guid guidModule,
            [MarshalAs(UnmanagedType.BStr)] out string pbstrName);

        /// <summary>
        /// pCallback, like the metadata and module objects, crosses as a bare IUnknown that the
        /// provider must query before it can use it.
        /// </summary>
        [PreserveSig]
        int LoadSymbolsFromCallback(
            [In] uint ulAppDomainID,
            [In] Guid guidModule,
            [In, MarshalAs(UnmanagedType.IUnknown)] object pUnkMetadataImport,
            [In, MarshalAs(UnmanagedType.IUnknown)] object pUnkCorDebugModule,
            [In, MarshalAs(UnmanagedType.BStr)] string bstrModuleName,
            [In, MarshalAs(UnmanagedType.BStr)] string bstrSymSearchPath,
            [In, MarshalAs(UnmanagedType.IUnknown)] object pCallback);

        [PreserveSig]
        int IsAddressSequencePoint(
            [In, MarshalAs(UnmanagedType.Interface)] IDebugAddress pAddress);

        [PreserveSig]
        int FunctionHasLineInfo(
            [In, MarshalAs(UnmanagedType.Interface)] IDebugAddress pAddress);

        [PreserveSig]
        int GetTypesByName(
            [In, MarshalAs(UnmanagedType.LPWStr)] string pszClassName,
            [In] NAME_MATCH nameMatch,
            [MarshalAs(UnmanagedType.Interface)] out IEnumDebugFields ppEnum);

        /// <summary>
        /// The parameters are those of LoadSymbols with pUnkCorDebugModule inserted after the
        /// metadata import. Parameter order is part of the native signature, so it cannot be
        /// rearranged.
        /// </summary>
        [PreserveSig]
        int LoadSymbolsWithCorModule(
            [In] uint ulAppDomainID,
            [In] Guid guidModule,
            [In] ulong baseAddress,
            [In, MarshalAs(UnmanagedType.IUnknown)] object pUnkMetadataImport,
            [In, MarshalAs(UnmanagedType.IUnknown)] object pUnkCorDebugModule,
            [In, MarshalAs(UnmanagedType.BStr)] string bstrModuleName,
            [In, MarshalAs(UnmanagedType.BStr)] string bstrSymSearchPath);

        [PreserveSig]
        int LoadSymbolsFromStreamWithCorModule(
            [In] uint ulAppDomainID,
            [In] Guid guidModule,
            [In] ulong baseAddress,
            [In, MarshalAs(UnmanagedType.IUnknown)] object pUnkMetadataImport,
            [In, MarshalAs(UnmanagedType.IUnknown)] object pUnkCorDebugModule,
            [In, MarshalAs(UnmanagedType.Interface)] IStream pStream);

        /// <summary>
        /// This is the final slot, so any new method belongs after it to leave the offsets of every
        /// earlier method unchanged.
        /// </summary>
        [PreserveSig]
        int GetTypeFromToken(
            [In] uint appDomain,
            [In] Guid guidModule,
            [In] uint tdToken,
            [MarshalAs(UnmanagedType.Interface)] out IDebugField ppField);
    }
}
