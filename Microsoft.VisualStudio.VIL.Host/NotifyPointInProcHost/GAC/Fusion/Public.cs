/*
 * Declares the COM interfaces, structures and constants used to work with the global assembly
 * cache through fusion.dll. Each interface's Guid lets the runtime query the native object for it.
 * Its methods must stay in the declared order because COM calls them by vtable slot. Methods
 * marked PreserveSig return the raw HRESULT as an int for the caller to check, while the others
 * throw on failure. The structures use sequential layout with Unicode strings so they match the
 * native layout field for field.
 */
namespace Microsoft.VisualStudio.Vil.NotifyPointInProcHost.GAC.Fusion
{
    using System;
    using System.Text;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    #region enums
    /// <summary>
    /// type of compare to be used when comparing assembly names (used by IAssemblyName.IsEqual())
    /// </summary>
    [Flags]
    enum ASM_CMP_FLAGS
    {
        /// <summary>
        /// Bit flags, combined with OR, that pick which name parts IsEqual compares.
        /// </summary>
        NAME = 0x1,
        MAJOR_VERSION = 0x2,
        MINOR_VERSION = 0x4,
        BUILD_NUMBER = 0x8,
        REVISION_NUMBER = 0x10,
        PUBLIC_KEY_TOKEN = 0x20,
        CULTURE = 0x40,
        CUSTOM = 0x80,
        /// <summary>
        /// ALL sets every bit from NAME to CUSTOM: 0x1|0x2|0x4|0x8|0x10|0x20|0x40|0x80 = 0xFF.
        /// </summary>
        ALL = (NAME | 
                MAJOR_VERSION | 
                MINOR_VERSION | 
                BUILD_NUMBER | 
                REVISION_NUMBER | 
                PUBLIC_KEY_TOKEN | 
                CULTURE | 
                CUSTOM
                ),
        /// <summary>
        /// DEFAULT is a separate bit above ALL, so ALL does not include it.
        /// </summary>
        DEFAULT = 0x100
    };

    /// <summary>
    /// Bit flags that can be combined, so GAC|ZAP is 0x3.
    /// </summary>
    [Flags]
    enum ASM_CACHE_FLAGS
    {
        ASM_CACHE_ZAP = 0x1,
        ASM_CACHE_GAC = 0x2,
        ASM_CACHE_DOWNLOAD = 0x4,
    };

    /// <summary>
    /// Result codes for UninstallAssembly's out parameter; numbering starts at 1 and each later
    /// member adds one, so REFERENCE_NOT_FOUND is 6.
    /// </summary>
    enum IASSEMBLYCACHE_UNINSTALL_DISPOSITION
    {
        IASSEMBLYCACHE_UNINSTALL_DISPOSITION_UNINSTALLED = 1,
        IASSEMBLYCACHE_UNINSTALL_DISPOSITION_STILL_IN_USE,
        IASSEMBLYCACHE_UNINSTALL_DISPOSITION_ALREADY_UNINSTALLED,
        IASSEMBLYCACHE_UNINSTALL_DISPOSITION_DELETE_PENDING,
        IASSEMBLYCACHE_UNINSTALL_DISPOSITION_HAS_INSTALL_REFERENCES,
        IASSEMBLYCACHE_UNINSTALL_DISPOSITION_REFERENCE_NOT_FOUND
    };

    /// <summary>
    /// InProcUniverse passes only VALIDATE to QueryAssemblyInfo.
    /// </summary>
    enum QUERYASMINFO_FLAG : uint
    {
        QUERYASMINFO_FLAG_VALIDATE = 0x00000001,   // Confirms that assembly and all dependencies are in the GAC
        QUERYASMINFO_FLAG_GETSIZE  = 0x00000002    // Gets the sizes of each of the files in the GAC
    };

    /// <summary>
    /// Bit flags choosing the parts GetDisplayName includes, so VERSION|CULTURE|PUBLIC_KEY_TOKEN is
    /// 0x7.
    /// </summary>
    [Flags]
    enum ASM_DISPLAY_FLAGS
    {
        VERSION = 0x1,
        CULTURE = 0x2,
        PUBLIC_KEY_TOKEN = 0x4,
        PUBLIC_KEY = 0x8,
        CUSTOM = 0x10,
        PROCESSORARCHITECTURE = 0x20,
        LANGUAGEID = 0x40
    };

    /// <summary>
    /// Available flags while creating an AssemblyName object
    /// </summary>
    enum CREATE_ASM_NAME_OBJ_FLAGS
    {
        /// <summary>
        /// Attempt to parse the display name to fill in the parts of the 
        /// assembly name.
        /// </summary>
        CANOF_PARSE_DISPLAY_NAME = 0x1,

        /// <summary>
        /// When parsing the display name, set default values for missing parts
        /// for version, culture, (retargetable?) and PKT.
        /// </summary>
        CANOF_SET_DEFAULT_VALUES = 0x2
    };

    internal enum IASSEMBLYCACHE_INSTALL_FLAG
    {
        IASSEMBLYCACHE_INSTALL_FLAG_REFRESH = 0x00000001,
        IASSEMBLYCACHE_INSTALL_FLAG_FORCE_REFRESH = 0x00000002
    }
    #endregion

    #region interfaces
    /// <summary>
    /// interface representing an enumerator to enumarate assemblies in the 
    /// cache
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("21b8916c-f28e-11d2-a473-00c04f8ef448")]
    interface IAssemblyEnum
    {
        /// <summary>
        /// Returns an HRESULT rather than throwing, so the end of the enumeration shows up as a
        /// return code.
        /// </summary>
        [PreserveSig]
        int GetNextAssembly(IntPtr pvReserved,            
                            out IAssemblyName ppName,
                            uint dwFlags);

        
        [PreserveSig]
        int Reset();

        [PreserveSig]
        int Clone(out IAssemblyEnum ppEnum);
        
    };

    /// <summary>
    /// interface representing an assembly name definition
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("CD193BC0-B4BC-11d2-9833-00C04FC31D2E")]
    interface IAssemblyName
    {
        [PreserveSig]
        int SetProperty(
                        ASM_NAME PropertyId,
                        IntPtr pvProperty,
                        uint cbProperty);
                        
        /// <summary>
        /// The caller supplies memory at pvProperty, and pcbProperty passes its size in and
        /// receives a size back.
        /// </summary>
        [PreserveSig]
        int GetProperty(
                        ASM_NAME PropertyId,
                        IntPtr pvProperty,
                        ref uint pcbProperty);
        
        [PreserveSig]
        int Finalize();

        /// <summary>
        /// Writes into szDisplayName up to the capacity in pccDisplayName, counted in characters,
        /// and updates that count.
        /// </summary>
        [PreserveSig]
        int GetDisplayName(
                            [Out, MarshalAs(UnmanagedType.LPWStr)]
                            StringBuilder szDisplayName,
                            ref uint pccDisplayName,
                            ASM_DISPLAY_FLAGS dwDisplayFlags);

        [PreserveSig]
        int BindToObject(
                            ref  Guid refIID,                            
                            [MarshalAs(UnmanagedType.IUnknown)]
                            object pUnkSink,
                            [MarshalAs(UnmanagedType.IUnknown)]
                            object pUnkContext,
                            [MarshalAs(UnmanagedType.LPWStr)]
                            string szCodeBase,
                            Int64 llFlags,
                            IntPtr pvReserved,
                            uint cbReserved,
                            out IntPtr ppv
                            );

        /// <summary>
        /// Uses the same in-and-out buffer count as GetDisplayName, for the simple name only.
        /// </summary>
        [PreserveSig]
        int GetName(
                    ref uint lpcwBuffer,
                    [Out, MarshalAs(UnmanagedType.LPWStr)]
                    StringBuilder pwzName);
        
        /// <summary>
        /// The version comes back as two 32-bit halves.
        /// </summary>
        [PreserveSig]
        int GetVersion(
                        out uint pdwVersionHi,
                        out uint pdwVersionLow);
        
        /// <summary>
        /// The result is an HRESULT, not a bool, for the parts picked by dwCmpFlags.
        /// </summary>
        [PreserveSig]            
        int IsEqual(
                    IAssemblyName pName,
                    ASM_CMP_FLAGS dwCmpFlags);

        [PreserveSig]
        int Clone(out IAssemblyName pName);
    };

    /// <summary>
    /// a FUSION_INSTALL_REFERENCE contains data indicating who is
    /// referencing a particular assembly in the cache. The dwFlags
    /// field may contain either GUID_REFSPEC_DOWNLOAD or GUID_REFSPEC_PACKAGE.
    /// If the FIRST flag is specifed, implies that this entry was created
    /// as a result of downloading a file. If the second flag is specified,
    /// a FUSION_PACKAGE_REFERENCE structure is expected after this
    /// structure.
    /// </summary>
#pragma warning disable 169   // unused fields in this struct
    [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
    struct FUSION_INSTALL_REFERENCE
    {
        /// <summary>
        /// Field order must match the native structure, because it is marshaled element by element
        /// in arrays.
        /// </summary>
        internal uint cbSize;
        internal uint dwFlags;
        internal Guid guidScheme;
        /// <summary>
        /// Strings marshal as Unicode pointers because of CharSet.Unicode on the struct.
        /// </summary>
        internal string szIdentifier;
        internal string szNonCannonicalData;
    }
#pragma warning restore 169

    /// <summary>
    /// The caller presets pszCurrentAssemblyPathBuf and cchBuf with a buffer and its length in
    /// characters, as DoResolveAssembly does with 1024.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    struct ASSEMBLY_INFO
    {
        internal uint cbAssemblyInfo;
        internal uint dwAssemblyFlags;
        internal ulong uliAssemblySizeInKB;
        /// <summary>
        /// Marshaled as a Unicode string pointer; after a successful query it holds the assembly's
        /// path in the cache.
        /// </summary>
        internal string pszCurrentAssemblyPathBuf;
        internal uint cchBuf;
    };

    /// <summary>
    /// interface representing ways to access item information in the
    /// assembly cache
    /// </summary>
    [ComImport]
    [Guid("e707dcde-d1cd-11d2-bab9-00c04f8eceae")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IAssemblyCache
    {
        /// <summary>
        /// Declared first because it fills the first slot after IUnknown; reordering these methods
        /// would call the wrong native function.
        /// </summary>
        [PreserveSig]
        int UninstallAssembly(
                            uint dwFlags,
                            [MarshalAs(UnmanagedType.LPWStr)]
                            string pszAssemblyName,
                            [MarshalAs(UnmanagedType.LPArray)]
                            FUSION_INSTALL_REFERENCE[] pRefData,
                            out uint pulDisposition);

        /// <summary>
        /// The only member InProcUniverse calls; pAsmInfo is passed by reference so the native side
        /// can write the path back into it.
        /// </summary>
        [PreserveSig]
        int QueryAssemblyInfo(
                            uint dwFlags,
                            [MarshalAs(UnmanagedType.LPWStr)]
                            string pszAssemblyName,
                            ref ASSEMBLY_INFO pAsmInfo                            
                            );

        [PreserveSig]
        int CreateAssemblyCacheItem(
                                    uint dwFlags,
                                    IntPtr pvReserved,
                                    out IAssemblyCacheItem ppAsmItem,
                                    [MarshalAs(UnmanagedType.LPWStr)]
                                    string pszAssemblyName                                    
                                    );
        /// <summary>
        /// The scavenger is received as a plain IUnknown object, since no interface for it is
        /// declared.
        /// </summary>
        [PreserveSig]
        int CreateAssemblyScavenger([MarshalAs(UnmanagedType.IUnknown)]
                                    out object ppAsmScavenger);

        /// <summary>
        /// pRefData marshals as a C-style array of install references.
        /// </summary>
        [PreserveSig]
        int InstallAssembly(
                            uint dwFlags,
                            [MarshalAs(UnmanagedType.LPWStr)]
                          string pszManifestFilePath,
                            [MarshalAs(UnmanagedType.LPArray)]
                            FUSION_INSTALL_REFERENCE[] pRefData
                            );
    }


    /// <summary>
    /// interface representing operations on a download item
    /// </summary>
    [ComImport]
    [Guid("9E3AAEB4-D1CD-11D2-BAB9-00C04F8ECEAE")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IAssemblyCacheItem
    {
        /// <summary>
        /// Without PreserveSig, a failing HRESULT from these methods throws a COMException instead
        /// of being returned.
        /// </summary>
        void CreateStream(
                            uint dwFlags,
                            [MarshalAs(UnmanagedType.LPWStr)]
                            string pszStreamName,
                            uint dwFormat,
                            uint dwFormatFlags,
                            out IStream ppIStream,
                            ref long puliMaxSize);

        void Commit(
                    uint dwFlags,
                    out long pulDisposition);

        
        void AbortItem();
    };

    /// <summary>
    /// interface representing enumeration of references that are responsible
    /// for putting an assembly into the GAC
    /// </summary>
    [ComImport]
    [Guid("56b1a988-7c0c-4aa2-8639-c3eb5a90226f")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IInstallReferenceEnum
    {
        /// <summary>
        /// Returns an HRESULT, so the caller can see the end of the enumeration without an
        /// exception.
        /// </summary>
        [PreserveSig()]
        int GetNextInstallReferenceItem(
                                        out IInstallReferenceItem ppRefItem,
                                        uint dwFlags,
                                        IntPtr pvReserved);
    }

    /// <summary>
    /// interface representing a reference for an assembly in the GAC. The
    /// reference denotes the parent that is holding this assembly in the GAC
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("582dac66-e678-449f-aba6-6faaec8a9394")]
    interface IInstallReferenceItem
    {
        /// <summary>
        /// ppRefData comes back as a marshaled array of references.
        /// </summary>
        [PreserveSig()]
        int GetReference(
                        [MarshalAs(UnmanagedType.LPArray)]
                        out FUSION_INSTALL_REFERENCE[] ppRefData,
                        uint dwFlags,
                        IntPtr pvReserved);
    }

    #endregion
}
