/*
 * Each decoder reads named private fields of a debuggee reflection object and maps them back to
 * LMR metadata: types through the runtime's type-id lookup, assemblies through the domain's
 * resolver, modules through their global type, and methods by a name search in the decoded
 * declaring type. ReadField and its typed wrappers do the field access. A missing field, failed
 * read, null where an object is needed, or an unresolved result raises
 * TargetReflectionObjectException with the reflection object's own LMR type.
 */
using System;
using System.Reflection.Adds;
using Microsoft.VisualStudio.Debugger.Metadata;
using Ilrun;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Microsoft.VisualStudio.VIL.DebuggerHost
{
    /// <summary>
    /// Turns the debuggee's reflection objects (RuntimeType, RuntimeAssembly, RuntimeModule,
    /// RuntimeMethodInfo/RuntimeConstructorInfo) into the interpreter's metadata objects, from the
    /// fields the runtime keeps in them.
    /// </summary>
    internal static class ReflectionDecoder
    {
        /// <summary>
        /// TryGetField adds DeclaredOnly and walks the base chain itself, so fields declared
        /// privately in base classes are found too.
        /// </summary>
        private const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        /// <summary>
        /// DeclaredOnly keeps inherited methods out of the search, so only the declaring type's own
        /// members count toward DecodeMethod's uniqueness check.
        /// </summary>
        private const BindingFlags AllMethods = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>
        /// A RuntimeType keeps its type handle (the MethodTable) in m_handle; the debuggee's runtime
        /// maps that handle (as a type id) back to the type.
        /// </summary>
        internal static Type DecodeType(GlobalContext context, ICorValue value)
        {
            ulong handle = ReadPointerField(value, "m_handle");
            ICorDebugType corDebugType;
            // The handle alone makes up the type id, with token2 left zero; a zero handle is
            // rejected before the runtime is asked.
            var typeId = new COR_TYPEID { token1 = handle, token2 = 0 };
            if (handle == 0 || HRUtility.Failed((HResult)((ICorDebugProcess5)value.AppDomain.Process.RawProcess).GetTypeForTypeID(typeId, out corDebugType)))
            {
                throw new TargetReflectionObjectException(value.LmrType);
            }
            // The runtime's type is wrapped in the value's app domain to get its LMR type.
            return new CorType(corDebugType, value.AppDomain).LmrType;
        }

        /// <summary>
        /// A RuntimeAssembly is found by the full name it caches (m_fullname).
        /// </summary>
        internal static Assembly DecodeAssembly(GlobalContext context, ICorValue value)
        {
            string fullName = ReadStringField(value, "m_fullname");
            // A null m_fullname and an assembly the resolver cannot find both end in the same
            // exception below.
            Assembly assembly = fullName == null ? null : Plumbing.GetAssemblyResolver(value).ResolveAssembly(new AssemblyName(fullName), false);
            if (assembly == null)
            {
                throw new TargetReflectionObjectException(value.LmrType);
            }
            return assembly;
        }

        /// <summary>
        /// A RuntimeModule keeps the type of its global (&lt;Module&gt;) type in m_runtimeType.
        /// </summary>
        internal static Module DecodeModule(GlobalContext context, ICorValue value)
        {
            ICorValue moduleType = ReadObjectField(value, "m_runtimeType");
            if (moduleType == null)
            {
                throw new TargetReflectionObjectException(value.LmrType);
            }
            // The module is the one that declares the decoded global type, so a bad m_runtimeType
            // fails inside DecodeType.
            return DecodeType(context, moduleType).Module;
        }

        /// <summary>
        /// A RuntimeMethodInfo/RuntimeConstructorInfo is found among the methods of its declaring type
        /// (m_declaringType) by its name (m_name, or the constructor's name); it must be the only one.
        /// </summary>
        internal static MethodBase DecodeMethod(GlobalContext context, ICorValue value)
        {
            ICorValue declaringTypeValue = ReadObjectField(value, "m_declaringType");
            if (declaringTypeValue == null)
            {
                throw new TargetReflectionObjectException(value.LmrType);
            }
            Type declaringType = DecodeType(context, declaringTypeValue);
            // An object type without an m_name field gets a null name, which switches the search
            // to constructors; a present m_name holding null does the same.
            string name = TryGetField(value.LmrType, "m_name") != null ? ReadStringField(value, "m_name") : null;
            MethodBase found = null;
            int count = 0;
            // The constructor array is cast to MethodBase[] so that both arms of the conditional
            // have one type.
            foreach (MethodBase method in name == null ? (MethodBase[])declaringType.GetConstructors(AllMethods) : declaringType.GetMethods(AllMethods))
            {
                // With a null name every constructor matches, static ones included because
                // AllMethods has Static, so a constructor decodes only when the type declares
                // exactly one.
                if (name == null || method.Name == name)
                {
                    found = method;
                    count++;
                }
            }
            // Overloads fail the decode: two methods named Foo give a count of 2 and throw, and a
            // name found nowhere gives 0.
            if (count != 1)
            {
                throw new TargetReflectionObjectException(value.LmrType);
            }
            return found;
        }

        private static FieldInfo TryGetField(Type type, string name)
        {
            // The search goes from the object's type upward and stops at the nearest declaration,
            // so a derived field hides a base field of the same name.
            for (Type t = type; t != null; t = t.BaseType)
            {
                FieldInfo field = t.GetField(name, InstanceFields | BindingFlags.DeclaredOnly);
                if (field != null)
                {
                    return field;
                }
            }
            return null;
        }

        private static ICorValue ReadField(ICorValue value, string name)
        {
            FieldInfo field = TryGetField(value.LmrType, name);
            ICorObjectValue objectValue = value.CastToObjectValue();
            ICorValue result;
            // Thanks to short-circuiting, TryGetFieldValue runs only when the field exists and the
            // value is an object, and each of the three failures throws.
            if (field == null || objectValue == null || HRUtility.Failed(objectValue.TryGetFieldValue(field, out result)))
            {
                throw new TargetReflectionObjectException(value.LmrType);
            }
            return result;
        }

        private static ulong ReadPointerField(ICorValue value, string name)
        {
            ICorValue fieldValue = ReadField(value, name);
            ICorGenericValue generic = fieldValue.CastToGenericValue();
            // When the field does not come back as a generic value but as an object value, the
            // pointer is read from that object's m_value field.
            if (generic == null)
            {
                ICorObjectValue boxed = fieldValue.CastToObjectValue();
                generic = boxed == null ? null : ReadField(boxed, "m_value").CastToGenericValue();
            }
            if (generic == null)
            {
                throw new TargetReflectionObjectException(value.LmrType);
            }
            byte[] bytes = generic.GetValueAsByteArray();
            // Eight or more bytes are read as a 64-bit value, otherwise only the first four: bytes
            // 00 10 00 00 give 0x1000 on a little-endian machine.
            return bytes.Length >= 8 ? BitConverter.ToUInt64(bytes, 0) : BitConverter.ToUInt32(bytes, 0);
        }

        private static ICorValue ReadObjectField(ICorValue value, string name)
        {
            ICorReferenceValue reference = ReadField(value, name).CastToReferenceValue();
            // A field that is not a reference, or a null reference, gives null, which callers turn
            // into the exception or a null name.
            return reference == null || reference.IsNull ? null : reference.Dereference();
        }

        private static string ReadStringField(ICorValue value, string name)
        {
            ICorValue target = ReadObjectField(value, name);
            ICorStringValue stringValue = target == null ? null : target.CastToStringValue();
            // A field pointing at an object that is not a string also yields null.
            return stringValue == null ? null : stringValue.String;
        }
    }
}
