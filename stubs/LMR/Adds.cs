/*
 * Stand-in for the System.Reflection.Adds part of Visual Studio's LMR metadata reader, which
 * NuGet does not serve: the type universe contract (ITypeUniverse), element types with every
 * spelling the callers use, the well-known types, metadata tokens and the metadata file base.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Debugger.Metadata;

namespace System.Reflection.Adds
{
    /// <summary>
    /// A closed set of assemblies that answers type and assembly lookups; every assembly made by
    /// AssemblyFactory belongs to one universe, which resolves its references by name.
    /// </summary>
    public interface ITypeUniverse
    {
        Microsoft.VisualStudio.Debugger.Metadata.Type GetBuiltInType(CorElementType elementType);
        Microsoft.VisualStudio.Debugger.Metadata.Type GetKnownType(KnownType knownType);
        Microsoft.VisualStudio.Debugger.Metadata.Type GetKnownTypeNoThrow(KnownType knownType);
        Microsoft.VisualStudio.Debugger.Metadata.Assembly GetSystemAssembly();
        Microsoft.VisualStudio.Debugger.Metadata.Assembly TryGetSystemAssembly();
        Microsoft.VisualStudio.Debugger.Metadata.Assembly ResolveAssembly(Microsoft.VisualStudio.Debugger.Metadata.AssemblyName name, bool fThrowOnError);
    }

    /// <summary>
    /// ECMA-335 element types. The callers spell them three ways (ELEMENT_TYPE_STRING, STRING,
    /// String); each spelling is an alias of the same value. ELEMENT_TYPE_TYPE (System.Type) is not
    /// a signature element type; it takes the custom attribute encoding's value.
    /// </summary>
    public enum CorElementType
    {
        ELEMENT_TYPE_END = 0x00, ELEMENT_TYPE_VOID = 0x01, ELEMENT_TYPE_BOOLEAN = 0x02, ELEMENT_TYPE_CHAR = 0x03,
        ELEMENT_TYPE_I1 = 0x04, ELEMENT_TYPE_U1 = 0x05, ELEMENT_TYPE_I2 = 0x06, ELEMENT_TYPE_U2 = 0x07,
        ELEMENT_TYPE_I4 = 0x08, ELEMENT_TYPE_U4 = 0x09, ELEMENT_TYPE_I8 = 0x0a, ELEMENT_TYPE_U8 = 0x0b,
        ELEMENT_TYPE_R4 = 0x0c, ELEMENT_TYPE_R8 = 0x0d, ELEMENT_TYPE_STRING = 0x0e, ELEMENT_TYPE_PTR = 0x0f,
        ELEMENT_TYPE_BYREF = 0x10, ELEMENT_TYPE_VALUETYPE = 0x11, ELEMENT_TYPE_CLASS = 0x12, ELEMENT_TYPE_VAR = 0x13,
        ELEMENT_TYPE_ARRAY = 0x14, ELEMENT_TYPE_GENERICINST = 0x15, ELEMENT_TYPE_TYPEDBYREF = 0x16,
        ELEMENT_TYPE_I = 0x18, ELEMENT_TYPE_U = 0x19, ELEMENT_TYPE_FNPTR = 0x1b, ELEMENT_TYPE_OBJECT = 0x1c,
        ELEMENT_TYPE_SZARRAY = 0x1d, ELEMENT_TYPE_MVAR = 0x1e, ELEMENT_TYPE_CMOD_REQD = 0x1f, ELEMENT_TYPE_CMOD_OPT = 0x20,
        ELEMENT_TYPE_SENTINEL = 0x41, ELEMENT_TYPE_PINNED = 0x45, ELEMENT_TYPE_TYPE = 0x50,
        ELEMENT_TYPE_SYSTEM_TYPE = ELEMENT_TYPE_TYPE,

        END = ELEMENT_TYPE_END, VOID = ELEMENT_TYPE_VOID, BOOLEAN = ELEMENT_TYPE_BOOLEAN, CHAR = ELEMENT_TYPE_CHAR,
        I1 = ELEMENT_TYPE_I1, U1 = ELEMENT_TYPE_U1, I2 = ELEMENT_TYPE_I2, U2 = ELEMENT_TYPE_U2, I4 = ELEMENT_TYPE_I4,
        U4 = ELEMENT_TYPE_U4, I8 = ELEMENT_TYPE_I8, U8 = ELEMENT_TYPE_U8, R4 = ELEMENT_TYPE_R4, R8 = ELEMENT_TYPE_R8,
        STRING = ELEMENT_TYPE_STRING, PTR = ELEMENT_TYPE_PTR, BYREF = ELEMENT_TYPE_BYREF, VALUETYPE = ELEMENT_TYPE_VALUETYPE,
        CLASS = ELEMENT_TYPE_CLASS, ARRAY = ELEMENT_TYPE_ARRAY, TYPEDBYREF = ELEMENT_TYPE_TYPEDBYREF, I = ELEMENT_TYPE_I,
        U = ELEMENT_TYPE_U, FNPTR = ELEMENT_TYPE_FNPTR, OBJECT = ELEMENT_TYPE_OBJECT, SZARRAY = ELEMENT_TYPE_SZARRAY,

        Void = ELEMENT_TYPE_VOID, Boolean = ELEMENT_TYPE_BOOLEAN, Char = ELEMENT_TYPE_CHAR, String = ELEMENT_TYPE_STRING,
        Pointer = ELEMENT_TYPE_PTR, Ptr = ELEMENT_TYPE_PTR, ByRef = ELEMENT_TYPE_BYREF, Byref = ELEMENT_TYPE_BYREF,
        ValueType = ELEMENT_TYPE_VALUETYPE, Class = ELEMENT_TYPE_CLASS, Array = ELEMENT_TYPE_ARRAY,
        FunctionPointer = ELEMENT_TYPE_FNPTR, FnPtr = ELEMENT_TYPE_FNPTR, Object = ELEMENT_TYPE_OBJECT,
        SzArray = ELEMENT_TYPE_SZARRAY, SZArray = ELEMENT_TYPE_SZARRAY, ZeroBasedArray = ELEMENT_TYPE_SZARRAY,
        Type = ELEMENT_TYPE_TYPE,
    }

    /// <summary>
    /// Types the interpreter looks up by identity rather than by name; a universe maps each to its
    /// definition. Several are spelled two ways by the callers (System_Exception and Exception).
    /// </summary>
    public enum KnownType
    {
        Null,
        System_Object, System_String, System_Type, System_Int32, System_Int64, System_Double, System_Decimal,
        System_Char, System_Guid, System_Delegate, System_MulticastDelegate, System_Exception,
        System_ArgumentException, System_ArgumentNullException, System_InvalidOperationException,
        System_InvalidProgramException, System_IO_FileNotFoundException, System_IO_TextWriter,
        System_IComparable, System_IFormattable, System_WeakReference, System_AppDomain,
        System_RuntimeTypeHandle, System_RuntimeMethodHandle, System_RuntimeFieldHandle,
        System_Runtime_CompilerServices_RuntimeHelpers, System_Threading_Thread,
        System_Threading_ExecutionContext, System_Globalization_CultureInfo,
        System_Globalization_NumberFormatInfo, System_Reflection_Assembly,
        System_Collections_Generic_List_1, System_Collections_Generic_IList_1,
        System_Diagnostics_Debug, SystemCore_EnumerableDebugView, SystemCore_EnumerableDebugViewT,
        Windows_ApplicationModel_ImmersiveBindContext,

        String = System_String, Exception = System_Exception, ArgumentException = System_ArgumentException,
        InvalidOperationException = System_InvalidOperationException,
        InvalidProgramException = System_InvalidProgramException, Thread = System_Threading_Thread,
        ExecutionContext = System_Threading_ExecutionContext, AppDomain = System_AppDomain,
        Assembly = System_Reflection_Assembly, List = System_Collections_Generic_List_1,
        IList = System_Collections_Generic_IList_1, Debug = System_Diagnostics_Debug,
        ImmersiveBindContext = Windows_ApplicationModel_ImmersiveBindContext,
    }

    /// <summary>Kinds of metadata tokens: the token's top byte.</summary>
    public enum TokenType
    {
        Module = 0x00000000, TypeRef = 0x01000000, TypeDef = 0x02000000, FieldDef = 0x04000000,
        MethodDef = 0x06000000, ParamDef = 0x08000000, InterfaceImpl = 0x09000000, MemberRef = 0x0a000000,
        CustomAttribute = 0x0c000000, Permission = 0x0e000000, Signature = 0x11000000, Event = 0x14000000,
        Property = 0x17000000, ModuleRef = 0x1a000000, TypeSpec = 0x1b000000, Assembly = 0x20000000,
        AssemblyRef = 0x23000000, File = 0x26000000, ExportedType = 0x27000000, ManifestResource = 0x28000000,
        GenericPar = 0x2a000000, MethodSpec = 0x2b000000, String = 0x70000000,
    }

    /// <summary>A metadata token: kind in the top byte, row index in the rest.</summary>
    public struct Token : IEquatable<Token>
    {
        private readonly int m_value;

        public Token(int value) { m_value = value; }

        public static Token Nil => new Token(0);
        public int Value => m_value;
        public int Index => m_value & 0x00FFFFFF;
        public TokenType TokenType => (TokenType)(m_value & unchecked((int)0xFF000000));

        public bool IsType(TokenType type) => TokenType == type;

        public bool Equals(Token other) => m_value == other.m_value;
        public override bool Equals(object obj) => obj is Token t && Equals(t);
        public override int GetHashCode() => m_value;
        public static bool operator ==(Token a, Token b) => a.m_value == b.m_value;
        public static bool operator !=(Token a, Token b) => a.m_value != b.m_value;
        public static explicit operator int(Token t) => t.m_value;
        public static implicit operator Token(int value) => new Token(value);
        public override string ToString() => "0x" + m_value.ToString("x8");
    }

    /// <summary>
    /// The bytes of one module's image. A file opened by MetadataDispenser holds the whole PE
    /// image; a host may derive its own (from a debuggee's memory) and serve RVAs itself.
    /// </summary>
    public abstract class MetadataFile : IDisposable
    {
        private readonly object m_import;

        protected MetadataFile() { }

        protected MetadataFile(object import) { m_import = import; }

        /// <summary>The importer a host built this file on, if any.</summary>
        public object RawImport => m_import;

        /// <summary>Bytes of the whole PE image, when this file has them (null otherwise).</summary>
        public virtual byte[] GetImage() => null;

        /// <summary>Path of the file the image came from, when there is one.</summary>
        public virtual string FilePath => null;

        public abstract byte[] ReadRva(long rva, int countBytes);

        /// <summary>Reads a structure of the image (a PE header) at rva.</summary>
        protected T ReadRvaStruct<T>(long rva) where T : struct
        {
            byte[] bytes = ReadRva(rva, Marshal.SizeOf(typeof(T)));
            GCHandle pin = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                return (T)Marshal.PtrToStructure(pin.AddrOfPinnedObject(), typeof(T));
            }
            finally
            {
                pin.Free();
            }
        }

        /// <summary>Reads the managed resource at offset in the resources directory.</summary>
        public abstract byte[] ReadResource(long offset);

        private bool m_disposed;

        public void Dispose()
        {
            Dispose(true);
            m_disposed = true;
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) { }

        /// <summary>Throws once the file has been disposed.</summary>
        protected void EnsureNotDispose()
        {
            if (m_disposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
        }
    }

    /// <summary>
    /// Releases COM references on runtimes that have them (a no-op elsewhere).
    /// </summary>
    public static class MarshalUtils
    {
        public static bool XPlatIsComObject(object o) => o != null && Marshal.IsComObject(o);

        public static int XPlatReleaseComObject(object o) => XPlatIsComObject(o) ? Marshal.ReleaseComObject(o) : 0;

        public static int XPlatRelease(IntPtr p) => p == IntPtr.Zero ? 0 : Marshal.Release(p);
    }

    /// <summary>
    /// A metadata file that holds its whole PE image in memory (what MetadataDispenser opens):
    /// RVAs are read from the image's sections.
    /// </summary>
    public class MetadataFileAndRvaResolver : MetadataFile
    {
        private readonly byte[] m_image;
        private readonly string m_path;
        private System.Reflection.PortableExecutable.PEReader m_peReader;
        private GCHandle m_pin;

        internal MetadataFileAndRvaResolver(byte[] image, string path)
        {
            m_image = image;
            m_path = path;
        }

        internal object Owner { get; set; }
        public override byte[] GetImage() => m_image;
        public override string FilePath => m_path;

        internal System.Reflection.PortableExecutable.PEReader PEReader =>
            m_peReader ?? (m_peReader = new System.Reflection.PortableExecutable.PEReader(System.Collections.Immutable.ImmutableArray.Create(m_image)));

        public override byte[] ReadRva(long rva, int countBytes)
        {
            System.Reflection.PortableExecutable.PEMemoryBlock block = PEReader.GetSectionData((int)rva);
            return System.Linq.ImmutableArrayExtensions.ToArray(block.GetContent(0, countBytes));
        }

        public override byte[] ReadResource(long offset)
        {
            int resources = PEReader.PEHeaders.CorHeader.ResourcesDirectory.RelativeVirtualAddress;
            int length = BitConverter.ToInt32(ReadRva(resources + offset, 4), 0);
            return ReadRva(resources + offset + 4, length);
        }

        /// <summary>Address and size of the metadata in the image, which stays pinned until Dispose.</summary>
        public IntPtr GetMetadataBytesPtr(out uint size)
        {
            lock (this)
            {
                if (!m_pin.IsAllocated)
                    m_pin = GCHandle.Alloc(m_image, GCHandleType.Pinned);
            }
            size = (uint)PEReader.PEHeaders.MetadataSize;
            return m_pin.AddrOfPinnedObject() + PEReader.PEHeaders.MetadataStartOffset;
        }

        protected override void Dispose(bool disposing)
        {
            m_peReader?.Dispose();
            m_peReader = null;
            lock (this)
            {
                if (m_pin.IsAllocated)
                    m_pin.Free();
            }
        }
    }

    /// <summary>PE image headers (the PE/COFF layout), as read by hosts that serve RVAs themselves.</summary>
    public static class ImageHelper
    {
        public const ushort IMAGE_NT_OPTIONAL_HDR32_MAGIC = 0x10b;
        public const ushort IMAGE_NT_OPTIONAL_HDR64_MAGIC = 0x20b;

        [StructLayout(LayoutKind.Sequential)]
        public struct IMAGE_DOS_HEADER
        {
            public ushort e_magic;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 29)] public ushort[] e_rest;
            public uint e_lfanew;

            public bool IsValid => e_magic == 0x5A4D; // "MZ"
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct IMAGE_FILE_HEADER
        {
            public ushort Machine;
            public ushort NumberOfSections;
            public uint TimeDateStamp;
            public uint PointerToSymbolTable;
            public uint NumberOfSymbols;
            public ushort SizeOfOptionalHeader;
            public ushort Characteristics;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct IMAGE_DATA_DIRECTORY
        {
            public uint VirtualAddress;
            public uint Size;
        }

        /// <summary>Signature, file header and the optional header's magic: enough to pick 32 or 64 bits.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct IMAGE_NT_HEADERS_HELPER
        {
            public uint Signature;
            public IMAGE_FILE_HEADER FileHeader;
            public ushort Magic;

            public bool IsValid => Signature == 0x00004550; // "PE\0\0"
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct IMAGE_DATA_DIRECTORIES
        {
            public IMAGE_DATA_DIRECTORY ExportTable, ImportTable, ResourceTable, ExceptionTable, CertificateTable,
                BaseRelocationTable, Debug, Architecture, GlobalPtr, TLSTable, LoadConfigTable, BoundImport, IAT,
                DelayImportDescriptor, ClrHeaderTable, Reserved;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct IMAGE_OPTIONAL_HEADER32
        {
            public ushort Magic;
            public byte MajorLinkerVersion, MinorLinkerVersion;
            public uint SizeOfCode, SizeOfInitializedData, SizeOfUninitializedData, AddressOfEntryPoint, BaseOfCode, BaseOfData, ImageBase;
            public uint SectionAlignment, FileAlignment;
            public ushort MajorOperatingSystemVersion, MinorOperatingSystemVersion, MajorImageVersion, MinorImageVersion,
                MajorSubsystemVersion, MinorSubsystemVersion;
            public uint Win32VersionValue, SizeOfImage, SizeOfHeaders, CheckSum;
            public ushort Subsystem, DllCharacteristics;
            public uint SizeOfStackReserve, SizeOfStackCommit, SizeOfHeapReserve, SizeOfHeapCommit, LoaderFlags, NumberOfRvaAndSizes;
            public IMAGE_DATA_DIRECTORIES Directories;

            public IMAGE_DATA_DIRECTORY ClrHeaderTable => Directories.ClrHeaderTable;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct IMAGE_OPTIONAL_HEADER64
        {
            public ushort Magic;
            public byte MajorLinkerVersion, MinorLinkerVersion;
            public uint SizeOfCode, SizeOfInitializedData, SizeOfUninitializedData, AddressOfEntryPoint, BaseOfCode;
            public ulong ImageBase;
            public uint SectionAlignment, FileAlignment;
            public ushort MajorOperatingSystemVersion, MinorOperatingSystemVersion, MajorImageVersion, MinorImageVersion,
                MajorSubsystemVersion, MinorSubsystemVersion;
            public uint Win32VersionValue, SizeOfImage, SizeOfHeaders, CheckSum;
            public ushort Subsystem, DllCharacteristics;
            public ulong SizeOfStackReserve, SizeOfStackCommit, SizeOfHeapReserve, SizeOfHeapCommit;
            public uint LoaderFlags, NumberOfRvaAndSizes;
            public IMAGE_DATA_DIRECTORIES Directories;

            public IMAGE_DATA_DIRECTORY ClrHeaderTable => Directories.ClrHeaderTable;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct IMAGE_NT_HEADERS_32
        {
            public uint Signature;
            public IMAGE_FILE_HEADER FileHeader;
            public IMAGE_OPTIONAL_HEADER32 OptionalHeader;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct IMAGE_NT_HEADERS_64
        {
            public uint Signature;
            public IMAGE_FILE_HEADER FileHeader;
            public IMAGE_OPTIONAL_HEADER64 OptionalHeader;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct IMAGE_COR20_HEADER
        {
            public uint cb;
            public ushort MajorRuntimeVersion, MinorRuntimeVersion;
            public IMAGE_DATA_DIRECTORY MetaData;
            public uint Flags;
            public uint EntryPointToken;
            public IMAGE_DATA_DIRECTORY Resources, StrongNameSignature, CodeManagerTable, VTableFixups, ExportAddressTableJumps, ManagedNativeHeader;
        }
    }
}

namespace System.Reflection.Adds
{
    /// <summary>
    /// A method the runtime adds to a type without metadata of its own (the array methods Get, Set,
    /// Address). This stand-in's loader gives those the nil token (0x06000000) and wraps them like
    /// any other method, so no instance of this class is ever made.
    /// </summary>
    public abstract class RuntimeAddedMethodInfo : Microsoft.VisualStudio.Debugger.Metadata.MethodInfo
    {
    }
}
