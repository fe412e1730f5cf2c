/*
 * Describes one loaded module of the debuggee. DbgModuleParameters carries the fixed module fields
 * and the lengths of the module's name strings. DbgModule keeps the base address and index, and
 * every property except Base calls EnsureParams before reading m_params. Each name is then fetched
 * once through DebuggeeInfo.DebugSymbols and cached, and GetDbgType turns a type name into a
 * DbgType bound to this module's base.
 */
using System;

namespace MS.Debuggers.DbgEng
{
    public struct DbgModuleParameters
    {
        /// <summary>
        /// Read only by DbgModule; the public getters expose the fixed fields, not the name lengths
        /// or m_reserved.
        /// </summary>
        internal ulong m_base;
        internal uint m_size;
        internal uint m_timeDateStamp;
        internal uint m_checksum;
        internal uint m_flags;
        internal SymbolMode m_symbolType;
        internal uint m_imageNameSize;
        internal uint m_moduleNameSize;
        internal uint m_loadedImageNameSize;
        internal uint m_symbolFileNameSize;
        internal uint m_mappedImageNameSize;
        internal ulong[] m_reserved;

        public SymbolMode SymbolType { get { return m_symbolType; } }
        public ulong Base { get { return m_base; } }
        public uint Size { get { return m_size; } }
        public uint TimeDateStamp { get { return m_timeDateStamp; } }
        public uint Checksum { get { return m_checksum; } }
        public uint Flags { get { return m_flags; } }
    }

    public partial class DbgModule
    {
        private    ulong m_base;

        private uint m_index;

        private DebuggeeInfo m_info;

        private bool m_isInited;

        private DbgModuleParameters m_params;

        private string m_imageName;

        private string m_name;

        private string m_loadedImageName;

        private string m_symbolFileName;

        private string m_mappedImageName;


        /// <summary>
        /// Locates the module by index as well as base; the base-only overload below stores
        /// uint.MaxValue in place of an index.
        /// </summary>
        internal DbgModule(DebuggeeInfo info, ulong @base, uint index)
        {
            this.m_info = info;
            this.m_base = @base;
            this.m_index = index;
            this.m_isInited = false;
        }

        internal DbgModule(DebuggeeInfo info, ulong @base)
        {
            this.m_info = info;
            this.m_base = @base;
            // uint.MaxValue takes the place of the index, and the name lookups pass it to
            // GetModuleNameString together with m_base.
            this.m_index = uint.MaxValue;
            this.m_isInited = false;
        }

        public ulong Base { get { return m_base; } }
        /// <summary>
        /// Each parameter property calls EnsureParams first and reads m_params only after it, so
        /// this class never reads the struct before that call.
        /// </summary>
        public uint Size { get { EnsureParams(); return m_params.m_size; } }
        public DateTime TimeStamp
        { 
            get 
            {
                EnsureParams();
                return (new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(m_params.m_timeDateStamp));
            } 
        }

        public uint Checksum { get { EnsureParams(); return m_params.m_checksum; } }
        public ModuleFlags Flags { get { EnsureParams(); return (ModuleFlags)m_params.m_flags; } }
        public SymbolMode SymbolType { get { EnsureParams(); return m_params.m_symbolType; } }

        public string ImageName
        {
            get
            {
                EnsureParams();
                // The name is fetched once and cached. The length stored in m_params is passed
                // with the request, which is why EnsureParams has to run first. If the lookup
                // returns null, the cache stays empty and the call is repeated on the next read.
                if (null == m_imageName)
                {
                    m_imageName = m_info.DebugSymbols.GetModuleNameString(ModuleNameType.Image, m_index, m_base, m_params.m_imageNameSize);
                }
                return m_imageName;
            }
        }

        public string Name
        {
            get
            {
                EnsureParams();
                if (null == m_name)
                {
                    // Same caching with the module-name length; the other name properties below
                    // differ only in name kind, cache field and length field.
                    m_name = m_info.DebugSymbols.GetModuleNameString(ModuleNameType.Module, m_index, m_base, m_params.m_moduleNameSize);
                }
                return m_name;
            }
        }

        public string LoadedImageName
        {
            get
            {
                EnsureParams();
                if (null == m_loadedImageName)
                {
                    m_loadedImageName = m_info.DebugSymbols.GetModuleNameString(ModuleNameType.LoadedImage, m_index, m_base, m_params.m_loadedImageNameSize);
                }
                return m_loadedImageName;
            }
        }

        public string SymbolFileName
        {
            get
            {
                EnsureParams();
                if (null == m_symbolFileName)
                {
                    m_symbolFileName = m_info.DebugSymbols.GetModuleNameString(ModuleNameType.SymbolFile, m_index, m_base, m_params.m_symbolFileNameSize);
                }
                return m_symbolFileName;
            }
        }

        public string MappedImageName
        {
            get
            {
                EnsureParams();
                if (null == m_mappedImageName)
                {
                    m_mappedImageName = m_info.DebugSymbols.GetModuleNameString(ModuleNameType.MappedImage, m_index, m_base, m_params.m_mappedImageNameSize);
                }
                return m_mappedImageName;
            }
        }

        public DbgType GetDbgType(string typeName)
        {
            // Looks up the id by this module's base address. The result is not cached, so each
            // call runs GetTypeId again and returns a new DbgType.
            uint typeId = m_info.DebugSymbols.GetTypeId(m_base, typeName);

            return new DbgType(m_info, m_base, typeId);
        }




    }

    
}
