/*
 * The layout of value types as the debuggee's runtime lays them out (size and field offsets), read
 * through ICorDebug's type layout queries and cached per type. GlobalContext also keeps an
 * allocator and a layout manager for objects the interpreter makes up (synthetic objects).
 */
using System.Collections.Generic;
using Ilrun;
using Microsoft.VisualStudio.Debugger.Metadata;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Microsoft.VisualStudio.VIL.DebuggerHost
{
    internal interface IMemoryAllocator
    {
    }

    /// <summary>
    /// Hands out addresses for synthetic objects, forward from the start.
    /// </summary>
    internal class ForwardMemoryAllocator : IMemoryAllocator
    {
    }

    internal interface ISyntheticLayoutManager
    {
    }

    internal class SyntheticLayoutManager : ISyntheticLayoutManager
    {
    }

    internal class ObjectLayoutManager
    {
        private readonly GlobalContext m_context;
        private readonly Dictionary<Type, IObjectLayout> m_layouts = new Dictionary<Type, IObjectLayout>();

        internal ObjectLayoutManager(GlobalContext context)
        {
            m_context = context;
        }

        /// <summary>
        /// The runtime's layout of a value type (offsets from the start of its data), or null when
        /// the type is not a value type or the runtime cannot tell.
        /// </summary>
        public IObjectLayout GetLayout(Type type)
        {
            IObjectLayout layout;
            if (m_layouts.TryGetValue(type, out layout))
            {
                return layout;
            }
            layout = type.IsValueType && !type.IsPrimitive && !type.IsEnum ? ReadLayout(type) : null;
            m_layouts[type] = layout;
            return layout;
        }

        private IObjectLayout ReadLayout(Type type)
        {
            CorType corType = CorDebugUtility.GetCorTypeForTypeX(type);
            if (corType == null)
            {
                return null;
            }
            COR_TYPEID id;
            if (HRUtility.Failed((HResult)((ICorDebugType2)corType.RawType).GetTypeID(out id)))
            {
                return null;
            }
            ICorDebugProcess5 process = (ICorDebugProcess5)m_context.CorProcess.RawProcess;
            COR_TYPE_LAYOUT typeLayout;
            if (HRUtility.Failed((HResult)process.GetTypeLayout(id, out typeLayout)))
            {
                return null;
            }
            COR_FIELD[] fields = new COR_FIELD[typeLayout.numFields];
            uint fetched = 0;
            if (fields.Length > 0 && HRUtility.Failed((HResult)process.GetTypeFields(id, (uint)fields.Length, fields, out fetched)))
            {
                return null;
            }

            var byToken = new Dictionary<int, FieldInfo>();
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                byToken[field.MetadataToken] = field;
            }
            // Offsets the runtime reports are into the boxed object; the data starts at boxOffset.
            var offsets = new Dictionary<FieldInfo, int>();
            for (int i = 0; i < fetched; i++)
            {
                FieldInfo field;
                if (byToken.TryGetValue((int)fields[i].fieldDef, out field))
                {
                    offsets[field] = (int)(fields[i].offset - typeLayout.boxOffset);
                }
            }
            return new ExplicitObjectLayout((int)(typeLayout.objectSize - typeLayout.boxOffset), offsets);
        }
    }
}
