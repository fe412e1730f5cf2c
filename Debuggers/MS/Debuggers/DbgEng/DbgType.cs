/*
 * Identifies one type by its module base address and type id, as produced by DbgModule.GetDbgType.
 * m_size stays without a value until the internal Size setter wraps one, and the class has no
 * getter for it.
 */
using System;
using System.Diagnostics.SymbolStore;

namespace MS.Debuggers.DbgEng
{
    public class DbgType
    {
        private DebuggeeInfo m_info;

        private ulong m_moduleBase;

        private uint m_typeId;

        private string m_name;

        private uint? m_size;

        internal DbgType(DebuggeeInfo info, ulong moduleBase, uint typeId)
        {
            m_info = info;
            m_moduleBase = moduleBase;
            m_typeId = typeId;
        }

        internal uint Size
        {
            set
            {
                m_size = (new Nullable<uint>(value));
            }
        }

    }
}
