using System.Collections.Generic;
using Ilrun;
using Microsoft.VisualStudio.Debugger;
using Microsoft.VisualStudio.Debugger.Clr;
using Microsoft.VisualStudio.Debugger.Metadata;
using Microsoft.VisualStudio.VIL.DebuggerHost;
using System.Reflection.Adds;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Microsoft.VisualStudio.VIL.VisualStudioHost.ClrNc
{
    /// <summary>
    /// The layout a natively compiled program gives a type (size and field offsets), as its runtime
    /// reports it through ICorDebug. Offsets are from the start of the fields: past the box of a value
    /// type, past the EEType pointer of an object.
    /// </summary>
    class ClrNcObjectLayout : IObjectLayout
    {
        private readonly int m_size;
        private readonly Dictionary<FieldInfo, int> m_offsets = new Dictionary<FieldInfo, int>();

        internal ClrNcObjectLayout(DkmClrRuntimeInstance runtime, CorProcess corProcess, Type type)
        {
            CorType corType = CorDebugUtility.GetCorTypeForTypeX(type);
            if (corType == null)
            {
                throw new AssertedInterpreterExecutionException("No runtime type for " + type);
            }
            COR_TYPEID id;
            ICorDebugProcess5 process = (ICorDebugProcess5)corProcess.RawProcess;
            COR_TYPE_LAYOUT typeLayout;
            if (HRUtility.Failed((HResult)((ICorDebugType2)corType.RawType).GetTypeID(out id))
                || HRUtility.Failed((HResult)process.GetTypeLayout(id, out typeLayout)))
            {
                throw new AssertedInterpreterExecutionException("No layout for " + type);
            }
            COR_FIELD[] fields = new COR_FIELD[typeLayout.numFields];
            uint fetched = 0;
            if (fields.Length > 0 && HRUtility.Failed((HResult)process.GetTypeFields(id, (uint)fields.Length, fields, out fetched)))
            {
                throw new AssertedInterpreterExecutionException("No fields for " + type);
            }

            bool is64Bit = (runtime.Process.SystemInformation.Flags & Microsoft.VisualStudio.Debugger.DefaultPort.DkmSystemInformationFlags.Is64Bit) != 0;
            int start = type.IsValueType ? (int)typeLayout.boxOffset : (is64Bit ? 8 : 4);
            m_size = (int)typeLayout.objectSize - start;

            var byToken = new Dictionary<int, FieldInfo>();
            foreach (FieldInfo field in Utility.GetAllInstanceFields(type))
            {
                byToken[field.MetadataToken] = field;
            }
            for (int i = 0; i < fetched; i++)
            {
                FieldInfo field;
                if (byToken.TryGetValue((int)fields[i].fieldDef, out field))
                {
                    m_offsets[field] = (int)fields[i].offset - start;
                }
            }
        }

        public int ObjectSize
        {
            get { return m_size; }
        }

        public int GetFieldOffset(FieldInfo field)
        {
            int offset;
            if (!m_offsets.TryGetValue(field, out offset))
            {
                throw new AssertedInterpreterExecutionException("No offset for field " + field.Name);
            }
            return offset;
        }
    }

    /// <summary>
    /// The handle of a method in a natively compiled program: it stands for the method's code, so a
    /// delegate made from it calls the method.
    /// </summary>
    class ClrNcRuntimeFunctionSlot : RuntimeHandleSlot
    {
        internal ClrNcRuntimeFunctionSlot(IHost host, MethodBase method)
            : base(host, method, host.TypeUniverse.GetKnownType(KnownType.System_RuntimeMethodHandle))
        {
        }
    }
}
