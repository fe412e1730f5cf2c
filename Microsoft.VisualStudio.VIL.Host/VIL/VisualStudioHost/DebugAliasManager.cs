using System;
using System.Collections.Generic;
using Ilrun;
using Microsoft.VisualStudio.VIL.DebuggerHost;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Microsoft.VisualStudio.VIL.VisualStudioHost
{
    /// <summary>
    /// A name the user gave a value in the debugger: an object id ($1, $2...) or a variable made in
    /// the Immediate window.
    /// </summary>
    internal abstract class DebugAlias
    {
        protected DebugAlias(string name)
        {
            Name = name;
        }

        internal string Name { get; }

        internal abstract Type GetDeclaredType();
    }

    /// <summary>
    /// An object id: a strong handle keeps the debuggee object alive and findable while it lives.
    /// </summary>
    internal sealed class ObjectIdAlias : DebugAlias
    {
        internal ObjectIdAlias(string name, ICorHandleValue handle, Type type)
            : base(name)
        {
            Handle = handle;
            m_type = type;
        }

        private readonly Type m_type;

        internal ICorHandleValue Handle { get; }

        internal override Type GetDeclaredType()
        {
            return m_type;
        }
    }

    /// <summary>
    /// A variable: its value lives on the interpreter's side; the payload describes its type the
    /// way the compiler that declared it does (dynamic, tuple names...).
    /// </summary>
    internal sealed class VariableAlias : DebugAlias
    {
        private readonly Type m_type;

        internal VariableAlias(string name, Type type, Guid customTypeInfoPayloadTypeId, byte[] customTypeInfoPayload)
            : base(name)
        {
            m_type = type;
            CustomTypeInfoPayloadTypeId = customTypeInfoPayloadTypeId;
            CustomTypeInfoPayload = customTypeInfoPayload == null ? null : new System.Collections.ObjectModel.ReadOnlyCollection<byte>(customTypeInfoPayload);
        }

        internal Guid CustomTypeInfoPayloadTypeId { get; }

        internal System.Collections.ObjectModel.ReadOnlyCollection<byte> CustomTypeInfoPayload { get; }

        internal Slot Value { get; set; }

        internal override Type GetDeclaredType()
        {
            return m_type;
        }
    }

    internal class DebugAliasManager
    {
        private readonly GlobalContext m_context;
        private readonly Dictionary<string, DebugAlias> m_aliases = new Dictionary<string, DebugAlias>(StringComparer.Ordinal);
        private int m_lastObjectId;

        internal DebugAliasManager(GlobalContext context)
        {
            m_context = context;
        }

        internal bool IsAlias(string name)
        {
            return m_aliases.ContainsKey(name);
        }

        internal bool IsVariable(string name)
        {
            DebugAlias alias;
            return m_aliases.TryGetValue(name, out alias) && alias is VariableAlias;
        }

        internal IEnumerable<DebugAlias> GetAllAliases()
        {
            return new List<DebugAlias>(m_aliases.Values);
        }

        /// <summary>
        /// Gives the object a new id ($1, $2...), or the one the debugger gave it, and holds it with a
        /// strong handle.
        /// </summary>
        internal string CreateObjectId(ICorHeapValue heapValue, string name = null)
        {
            name = name ?? "$" + (++m_lastObjectId);
            ICorHandleValue handle = heapValue.CreateHandle(CorDebugHandleType.HANDLE_STRONG);
            m_aliases.Add(name, new ObjectIdAlias(name, handle, heapValue.LmrType));
            return name;
        }

        internal void CreateVariable(Type type, string name, Guid customTypeInfoPayloadTypeId, byte[] customTypeInfoPayload)
        {
            var variable = new VariableAlias(name, type, customTypeInfoPayloadTypeId, customTypeInfoPayload);
            variable.Value = m_context.GetLocalContext().VM.GetDefaultValueForType2(type);
            m_aliases.Add(name, variable);
        }

        internal void DeleteAlias(string name)
        {
            DebugAlias alias;
            if (!m_aliases.TryGetValue(name, out alias))
            {
                return;
            }
            m_aliases.Remove(name);
            var objectId = alias as ObjectIdAlias;
            if (objectId != null)
            {
                objectId.Handle.Dispose();
            }
        }

        /// <summary>
        /// The value the alias names now.
        /// </summary>
        internal Slot GetAliasValue(string name)
        {
            DebugAlias alias = m_aliases[name];
            var variable = alias as VariableAlias;
            if (variable != null)
            {
                return variable.Value;
            }
            return m_context.GetSlotForCorValue(((ObjectIdAlias)alias).Handle);
        }

        internal Type GetDeclaredType(string name)
        {
            return m_aliases[name].GetDeclaredType();
        }

        internal void SetVariableValue(string name, Slot value)
        {
            ((VariableAlias)m_aliases[name]).Value = value;
        }

        /// <summary>
        /// The object id of the object, or null when it has none.
        /// </summary>
        internal string GetAliasForHeapValue(ICorHeapValue heapValue)
        {
            ulong address = heapValue.Address;
            foreach (DebugAlias alias in m_aliases.Values)
            {
                var objectId = alias as ObjectIdAlias;
                if (objectId != null && !objectId.Handle.IsNull && (ulong)objectId.Handle.Value == address)
                {
                    return alias.Name;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// The address of a debugger variable, so the interpreted code can assign it.
    /// </summary>
    internal class VariableAddressSlot : BaseAddressSlot
    {
        private readonly string m_name;
        private readonly DebugAliasManager m_manager;

        internal VariableAddressSlot(string name, DebugAliasManager manager, IHost host)
            : base(host)
        {
            m_name = name;
            m_manager = manager;
        }

        internal override ICollection<Slot> ChildSlots
        {
            get { return new Slot[0]; }
        }

        public override Type GetTypeX()
        {
            return m_manager.GetDeclaredType(m_name).MakeByRefType();
        }

        public override Slot LoadIndirect()
        {
            return m_manager.GetAliasValue(m_name);
        }

        public override void StoreIndirect(Slot value)
        {
            m_manager.SetVariableValue(m_name, value);
        }

        public override string ToString()
        {
            return "Address of debugger variable " + m_name;
        }
    }
}
