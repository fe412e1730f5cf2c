using System.Diagnostics.CodeAnalysis;
using System.Reflection.Adds;
using Microsoft.VisualStudio.Debugger.Metadata;
using Microsoft.MetadataReader;
using System;
using System.IO;
using System.Linq;
using System.Reflection.PortableExecutable;
using Ilrun;

namespace Microsoft.VisualStudio.VIL.DebuggerHost
{
    // Represents a metadata file corresponding to a managed binary that has been loaded into the debugger.
    internal class DebuggerMetadataFile : MetadataFile
    {
        private AssemblyResolver m_resolver;

        // The module to which this metadata file instance corresponds.
        private CorModule m_module;

        // Non-null iff GetRawMetadata() has already been called and the metadata obtained from the GlobalContext.
        private MetadataOnlyModule m_rawMetadataFileModule;

        // Remember if GetRawMetadata() has returned to avoid having to make a repeated host call
        // just to confirm that the raw metadata could not be obtained.
        private bool m_fNoRawMetadata;

        public DebuggerMetadataFile (AssemblyResolver resolver, CorModule module, IMetadataImport import)
            : base (import)
        {
            m_resolver = resolver;
            m_module = module;
        }

        // Lets us know that the original module for the
        // metadata represented by this metadata file instance has just been loaded.
        internal void OnManagedBinaryLoaded ()
        {
            m_fNoRawMetadata = false;
        }

        private void LoadMetadata (string path)
        {
            MetadataFile metadataFile = new MetadataDispenser().OpenFileAsFileMapping(path);
            m_rawMetadataFileModule = new MetadataOnlyModule(m_resolver, metadataFile, m_module.Name);
        }
        
        private MetadataOnlyModule GetRawMetadata ()
        {
            if (m_rawMetadataFileModule == null)
            {
                if (m_fNoRawMetadata)
                    return null;
                
                if (m_module.IsInMemory || m_module.IsDynamic)
                {
                    // In-memory and dynamic modules have no metadata file on disk.
                    m_fNoRawMetadata = true;
                    return null;
                }

                // This might fail if the metadata file is not yet available.
                string metadataFilePath = m_resolver.GlobalContext.GetMetadataLocationForCorModule(m_module);
                if (metadataFilePath == null)
                {
                    m_fNoRawMetadata = true;
                    return null;
                }
                
                LoadMetadata(metadataFilePath);
            }

            return m_rawMetadataFileModule;
        }

        protected override void Dispose (bool disposing)
        {
            // Release references to managed objects.
            m_resolver = null;
            m_module = null;

            if (disposing && m_rawMetadataFileModule != null)
                m_rawMetadataFileModule.Dispose();

            // Base class MUST be called last!
            base.Dispose (disposing);
        }

        public override byte[] ReadRva(long rva, int countBytes)
        {
            EnsureNotDispose();

            if (m_rawMetadataFileModule != null)
                return m_rawMetadataFileModule.RawMetadata.ReadRva(rva, countBytes);

            try
            {
                ulong baseAddr = m_module.BaseAddress;
                if (baseAddr == 0)
                {
                    Module dbgModule = m_resolver.ResolveModule (m_module);
                    throw new InterpreterExecutionException("Can't resolve base address for module:" + dbgModule.ScopeName);
                }

                ulong limit = baseAddr + (ulong)m_module.Size;
                ulong begin = baseAddr + (ulong)rva;
                if (begin < baseAddr || limit < (ulong)((long)begin+countBytes))
                    throw new InterpreterExecutionException("Attempt to read illegal RVA range");

                byte[] buffer = new byte[countBytes];
                m_module.Process.ReadMemory(begin, buffer);
                return buffer;
            }
            catch (MemoryReadException ex)
            {
                // Special case the fact that the metadata for a module might not be available in memory.
                if ((int)HRUtility.GetHRForException(ex) == unchecked((int)0x80131C49))
                {
					// Try to get the raw metadata instead.
					var rawMetadata = GetRawMetadata();
					if (rawMetadata != null)
					    return rawMetadata.RawMetadata.ReadRva(rva, countBytes);
                }
                throw;
            }
        }
      
        
        public override byte[] GetImage()
        {
            EnsureNotDispose();

            return GetModuleImage(m_module, this);
        }

        /// <summary>
        /// The module's PE image as its file lays it out (what a metadata reader loads): the module's file, or
        /// the bytes the module's metadata file reads at its RVAs in the debuggee with each section put back at
        /// its place in the file. A dynamic module has no image.
        /// </summary>
        internal static byte[] GetModuleImage(CorModule module, MetadataFile file)
        {
            if (module.IsDynamic)
                return null;
            if (!module.IsInMemory && File.Exists(module.Name))
                return File.ReadAllBytes(module.Name);

            byte[] mapped = file.ReadRva(0, module.Size);
            var headers = new PEHeaders(new MemoryStream(mapped), mapped.Length, isLoadedImage: true);
            byte[] image = new byte[headers.SectionHeaders.Max(section => section.PointerToRawData + section.SizeOfRawData)];
            Array.Copy(mapped, image, headers.PEHeader.SizeOfHeaders);
            foreach (SectionHeader section in headers.SectionHeaders)
                Array.Copy(mapped, section.VirtualAddress, image, section.PointerToRawData, Math.Min(section.SizeOfRawData, section.VirtualSize));
            return image;
        }

        [SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "ReadResource")]
        public override byte[] ReadResource(long offset)
        {
            // Resources can't be read from a module that was dynamically generated or loaded from memory.
            if (m_module.IsDynamic || m_module.IsInMemory)
            {
                throw new InterpreterExecutionException("ReadResource() not supported for dynamic modules");
            }
            int clrHeaderOff = GetClrHeaderOffset();
            ImageHelper.IMAGE_COR20_HEADER clrHeader = ReadRvaStruct<ImageHelper.IMAGE_COR20_HEADER>(clrHeaderOff);
            long resourcesBaseRva = clrHeader.Resources.VirtualAddress;

            byte[] lenBytes = ReadRva(resourcesBaseRva + offset, 4);
            int length = BitConverter.ToInt32(lenBytes, 0);

            return ReadRva(resourcesBaseRva + offset + 4, length);
        }
        
        
        private int GetClrHeaderOffset()
        {
            ImageHelper.IMAGE_DOS_HEADER dosHeader = ReadRvaStruct<ImageHelper.IMAGE_DOS_HEADER>(0);
            if (!dosHeader.IsValid)
                throw new InterpreterExecutionException(Resources.InvalidFileFormat);

            uint ntHeaderOffset = dosHeader.e_lfanew;

            ImageHelper.IMAGE_NT_HEADERS_HELPER ntHeadersHelpers = ReadRvaStruct<ImageHelper.IMAGE_NT_HEADERS_HELPER>(ntHeaderOffset);
            if (!ntHeadersHelpers.IsValid)
                throw new InterpreterExecutionException(Resources.InvalidFileFormat);

            if (ntHeadersHelpers.Magic == ImageHelper.IMAGE_NT_OPTIONAL_HDR32_MAGIC)
                return (int)ReadRvaStruct<ImageHelper.IMAGE_NT_HEADERS_32>(ntHeaderOffset).OptionalHeader.ClrHeaderTable.VirtualAddress;

            if (ntHeadersHelpers.Magic == ImageHelper.IMAGE_NT_OPTIONAL_HDR64_MAGIC)
                return (int)ReadRvaStruct<ImageHelper.IMAGE_NT_HEADERS_64>(ntHeaderOffset).OptionalHeader.ClrHeaderTable.VirtualAddress;

            throw new InterpreterExecutionException(Resources.UnsupportedImageType);
        }
    }
}
