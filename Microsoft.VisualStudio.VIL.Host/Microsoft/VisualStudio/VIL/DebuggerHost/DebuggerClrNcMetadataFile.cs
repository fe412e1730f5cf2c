/*
 * Serves metadata for a module in the debuggee, reading the module's raw data through the
 * debugger. RVA reads go to the resolver's GlobalContext together with the module, the whole image
 * comes from DebuggerMetadataFile.GetModuleImage, and resource reads throw. Dispose drops the
 * resolver and module references, and ReadRva and GetImage both call EnsureNotDispose before
 * touching those fields.
 */
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Reflection.Adds;
using Microsoft.MetadataReader;
using Microsoft.VisualStudio.Debugger.Metadata;

using Ilrun;

namespace Microsoft.VisualStudio.VIL.DebuggerHost
{
    internal class DebuggerClrNcMetaDataFile : MetadataFile
    {
        private AssemblyResolver m_resolver;
        private CorModule m_module;
        
        public DebuggerClrNcMetaDataFile(AssemblyResolver resolver, CorModule module, IMetadataImport import)
            : base(import)
        {
            m_resolver = resolver;
            m_module = module;
        }

        protected override void Dispose(bool disposing)
        {
            // Both references are cleared before base disposal, so later reads depend on
            // EnsureNotDispose rather than on these fields.
            m_resolver = null;
            m_module = null;
            base.Dispose(disposing);
        }

        public override byte[] ReadRva(long rva, int countBytes)
        {
            EnsureNotDispose();

            return m_resolver.GlobalContext.ReadRvaForClrNcModule(m_module, rva, countBytes);
        }

        public override byte[] GetImage()
        {
            EnsureNotDispose();

            return DebuggerMetadataFile.GetModuleImage(m_module, this);
        }

        [SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "ReadResource")]
        public override byte[] ReadResource(long offset)
        {
            throw new AssertedInterpreterExecutionException("ReadResource is NYI");
        }
    }
}
