/*
 * Stand-in for Visual Studio's LMR metadata reader (assembly Microsoft.VisualStudio.Debugger.Metadata,
 * namespaces Microsoft.VisualStudio.Debugger.Metadata, System.Reflection.Adds and
 * Microsoft.MetadataReader), which ships only with Visual Studio and is not served by NuGet.
 * LMR is reflection over metadata alone: types, members, method bodies and tokens of assemblies
 * that are read, never loaded to run. This file holds the reflection model the callers use
 * (Type, MethodBase, FieldInfo, Assembly, Module ...), shaped like System.Reflection's but its
 * own types, so a type of the interpreted program never mixes with a type of the running host.
 * The work is done by System.Reflection.MetadataLoadContext and System.Reflection.Metadata
 * (MetadataOnly.cs); only the members the callers use are here.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection.Adds;
using System.Runtime.InteropServices;
using RuntimeTypeAttributes = System.Reflection.TypeAttributes;
using RuntimeMethodAttributes = System.Reflection.MethodAttributes;
using RuntimeFieldAttributes = System.Reflection.FieldAttributes;
using RuntimeParameterAttributes = System.Reflection.ParameterAttributes;
using RuntimeMethodImplAttributes = System.Reflection.MethodImplAttributes;
using RuntimeCallingConventions = System.Reflection.CallingConventions;
using RuntimeExceptionHandlingClauseOptions = System.Reflection.ExceptionHandlingClauseOptions;

namespace Microsoft.VisualStudio.Debugger.Metadata
{
    /// <summary>Member lookup flags; same values as System.Reflection.BindingFlags.</summary>
    [Flags]
    public enum BindingFlags
    {
        Default = 0, IgnoreCase = 1, DeclaredOnly = 2, Instance = 4, Static = 8, Public = 16, NonPublic = 32,
        FlattenHierarchy = 64, InvokeMethod = 256, CreateInstance = 512, GetField = 1024, SetField = 2048,
        GetProperty = 4096, SetProperty = 8192,
    }

    /// <summary>Same values as System.Reflection.ProcessorArchitecture.</summary>
    public enum ProcessorArchitecture { None, MSIL, X86, IA64, Amd64, Arm }

    /// <summary>Kinds of members; same values as System.Reflection.MemberTypes.</summary>
    [Flags]
    public enum MemberTypes
    {
        Constructor = 1, Event = 2, Field = 4, Method = 8, Property = 16, TypeInfo = 32, Custom = 64, NestedType = 128,
        All = Constructor | Event | Field | Method | Property | TypeInfo | NestedType,
    }

    public enum AssemblyContentType { Default, WindowsRuntime }

    public abstract class MemberInfo
    {
        public abstract string Name { get; }
        public abstract Type DeclaringType { get; }
        public abstract int MetadataToken { get; }
        public abstract Module Module { get; }
        public abstract IList<CustomAttributeData> GetCustomAttributesData();
        public override string ToString() => Name;
    }

    /// <summary>A type of the metadata universe: definitions, generic instances, arrays, pointers, byrefs.</summary>
    public abstract class Type : MemberInfo
    {
        public abstract string FullName { get; }
        public abstract string Namespace { get; }
        public abstract string AssemblyQualifiedName { get; }
        public abstract Assembly Assembly { get; }
        public abstract Type BaseType { get; }
        public abstract RuntimeTypeAttributes Attributes { get; }
        public abstract bool IsValueType { get; }
        public abstract bool IsEnum { get; }
        public abstract bool IsPrimitive { get; }
        public abstract bool IsArray { get; }
        public abstract bool IsPointer { get; }
        public abstract bool IsByRef { get; }
        public virtual bool IsFunctionPointer => false;

        /// <summary>The element type that stands for this type in a signature (CLASS or VALUETYPE for a named non-primitive type).</summary>
        public abstract CorElementType GetCorElementType();

        /// <summary>Return type of a function pointer type.</summary>
        public virtual Type GetFunctionReturnType() => throw new InvalidOperationException("Not a function pointer type.");

        /// <summary>Parameter types of a function pointer type.</summary>
        public virtual Type[] GetFunctionArgumentTypes() => throw new InvalidOperationException("Not a function pointer type.");
        public bool HasElementType => IsArray || IsPointer || IsByRef;
        public abstract bool IsGenericType { get; }
        public abstract bool IsGenericTypeDefinition { get; }
        public abstract bool IsGenericParameter { get; }
        public abstract int GenericParameterPosition { get; }
        public abstract MethodBase DeclaringMethod { get; }
        public abstract bool ContainsGenericParameters { get; }
        public bool IsNested => DeclaringType != null && !IsGenericParameter;
        public bool IsInterface => (Attributes & RuntimeTypeAttributes.ClassSemanticsMask) == RuntimeTypeAttributes.Interface;
        public bool IsClass => !IsInterface && !IsValueType;
        public bool IsAbstract => (Attributes & RuntimeTypeAttributes.Abstract) != 0;
        public bool IsSealed => (Attributes & RuntimeTypeAttributes.Sealed) != 0;
        public bool IsPublic => (Attributes & RuntimeTypeAttributes.VisibilityMask) == RuntimeTypeAttributes.Public;
        public bool IsExplicitLayout => (Attributes & RuntimeTypeAttributes.LayoutMask) == RuntimeTypeAttributes.ExplicitLayout;
        public abstract StructLayoutAttribute StructLayoutAttribute { get; }

        public abstract Type GetElementType();
        public abstract int GetArrayRank();
        public abstract Type[] GetGenericArguments();
        public abstract Type GetGenericTypeDefinition();
        public abstract Type[] GetGenericParameterConstraints();
        public abstract Type MakeGenericType(params Type[] typeArguments);
        public abstract Type MakeArrayType();
        public abstract Type MakeArrayType(int rank);
        public abstract Type MakePointerType();
        public abstract Type MakeByRefType();
        public abstract Type GetEnumUnderlyingType();

        public abstract MethodInfo[] GetMethods(BindingFlags bindingAttr);
        public abstract ConstructorInfo[] GetConstructors(BindingFlags bindingAttr);
        public abstract FieldInfo[] GetFields(BindingFlags bindingAttr);
        public abstract PropertyInfo[] GetProperties(BindingFlags bindingAttr);
        public abstract Type[] GetNestedTypes(BindingFlags bindingAttr);
        public abstract Type[] GetInterfaces();

        public MethodInfo[] GetMethods() => GetMethods(DefaultLookup);
        public ConstructorInfo[] GetConstructors() => GetConstructors(BindingFlags.Public | BindingFlags.Instance);
        public FieldInfo[] GetFields() => GetFields(DefaultLookup);
        public PropertyInfo[] GetProperties() => GetProperties(DefaultLookup);

        public MethodInfo GetMethod(string name) => GetMethod(name, DefaultLookup);
        public MethodInfo GetMethod(string name, BindingFlags bindingAttr) =>
            Single(Array.FindAll(GetMethods(bindingAttr), m => m.Name == name), name);
        public MethodInfo GetMethod(string name, Type[] types) => GetMethod(name, DefaultLookup, null, types, null);
        /// <summary>
        /// The binder and modifiers are ignored: each parameter type must equal the given one
        /// exactly, and the first such method is returned. System.Reflection's default binder also
        /// accepts argument types that convert to the parameter types, and it throws
        /// AmbiguousMatchException when several methods fit equally well.
        /// </summary>
        public MethodInfo GetMethod(string name, BindingFlags bindingAttr, object binder, Type[] types, object modifiers) =>
            Array.Find(GetMethods(bindingAttr), m => m.Name == name && ParametersMatch(m, types));
        public ConstructorInfo GetConstructor(Type[] types) =>
            GetConstructor(BindingFlags.Public | BindingFlags.Instance, null, types, null);
        /// <summary>
        /// Here too the binder and modifiers are ignored and only exactly equal parameter types
        /// match, unlike System.Reflection's default binder, which also accepts compatible types.
        /// </summary>
        public ConstructorInfo GetConstructor(BindingFlags bindingAttr, object binder, Type[] types, object modifiers) =>
            Array.Find(GetConstructors(bindingAttr), m => ParametersMatch(m, types));
        public FieldInfo GetField(string name) => GetField(name, DefaultLookup);
        public FieldInfo GetField(string name, BindingFlags bindingAttr) => Array.Find(GetFields(bindingAttr), f => f.Name == name);
        public PropertyInfo GetProperty(string name) => GetProperty(name, DefaultLookup);
        public PropertyInfo GetProperty(string name, BindingFlags bindingAttr) =>
            Single(Array.FindAll(GetProperties(bindingAttr), p => p.Name == name), name);
        public Type GetNestedType(string name) => GetNestedType(name, BindingFlags.Public);
        public Type GetNestedType(string name, BindingFlags bindingAttr) => Array.Find(GetNestedTypes(bindingAttr), t => t.Name == name);
        public Type GetInterface(string name) =>
            Array.Find(GetInterfaces(), t => t.Name == name || t.FullName == name);

        /// <summary>
        /// Maps the interface's methods to the methods of this type that implement them (explicit
        /// implementations through MethodImpl first, then public virtual methods by name and
        /// signature, up the base types).
        /// </summary>
        public abstract InterfaceMapping GetInterfaceMap(Type interfaceType);

        public bool IsSubclassOf(Type c)
        {
            for (Type t = BaseType; t != null; t = t.BaseType)
                if (t.Equals(c)) return true;
            return false;
        }

        public abstract bool IsAssignableFrom(Type c);

        private const BindingFlags DefaultLookup = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;

        private static T Single<T>(T[] found, string name) where T : class
        {
            if (found.Length > 1)
                throw new System.Reflection.AmbiguousMatchException("Ambiguous match found for '" + name + "'.");
            return found.Length == 0 ? null : found[0];
        }

        private static bool ParametersMatch(MethodBase m, Type[] types)
        {
            ParameterInfo[] ps = m.GetParameters();
            // A null types array matches a method or constructor with any parameters here, whereas
            // System.Reflection's GetMethod and GetConstructor throw ArgumentNullException for
            // null types.
            if (types == null) return true;
            if (ps.Length != types.Length) return false;
            for (int i = 0; i < ps.Length; i++)
                if (!ps[i].ParameterType.Equals(types[i])) return false;
            return true;
        }

        public override string ToString() => FullName ?? Name;
    }

    /// <summary>Interface-to-implementation map of one type (as System.Reflection.InterfaceMapping).</summary>
    public struct InterfaceMapping
    {
        public MethodInfo[] TargetMethods;
        public MethodInfo[] InterfaceMethods;
    }

    public abstract class MethodBase : MemberInfo
    {
        private Dictionary<System.Type, object> m_cache;

        public abstract RuntimeMethodAttributes Attributes { get; }
        public abstract RuntimeCallingConventions CallingConvention { get; }
        public abstract ParameterInfo[] GetParameters();
        public abstract RuntimeMethodImplAttributes GetMethodImplementationFlags();
        public abstract MethodBody GetMethodBody();
        public abstract bool IsGenericMethod { get; }
        public abstract bool IsGenericMethodDefinition { get; }
        public abstract bool ContainsGenericParameters { get; }
        public abstract Type[] GetGenericArguments();

        public bool IsPublic => (Attributes & RuntimeMethodAttributes.MemberAccessMask) == RuntimeMethodAttributes.Public;
        public bool IsPrivate => (Attributes & RuntimeMethodAttributes.MemberAccessMask) == RuntimeMethodAttributes.Private;
        public bool IsStatic => (Attributes & RuntimeMethodAttributes.Static) != 0;
        public bool IsVirtual => (Attributes & RuntimeMethodAttributes.Virtual) != 0;
        public bool IsAbstract => (Attributes & RuntimeMethodAttributes.Abstract) != 0;
        public bool IsFinal => (Attributes & RuntimeMethodAttributes.Final) != 0;
        public bool IsSpecialName => (Attributes & RuntimeMethodAttributes.SpecialName) != 0;
        /// <summary>
        /// A static type initializer (.cctor) is wrapped as a ConstructorInfo too, so this is true
        /// for it as well. System.Reflection's IsConstructor is false for static constructors.
        /// </summary>
        public bool IsConstructor => this is ConstructorInfo;

        /// <summary>Name with the declaring type's full name, as Type.Method.</summary>
        public string FullName => DeclaringType == null ? Name : DeclaringType.FullName + "." + Name;

        /// <summary>One value per type T kept with this method, for the interpreter's per-method data.</summary>
        public bool TryGetCachedValue<T>(out T value)
        {
            lock (this)
            {
                if (m_cache != null && m_cache.TryGetValue(typeof(T), out object o))
                {
                    value = (T)o;
                    return true;
                }
            }
            value = default(T);
            return false;
        }

        public void SetCachedValue<T>(T value)
        {
            lock (this)
            {
                (m_cache ?? (m_cache = new Dictionary<System.Type, object>()))[typeof(T)] = value;
            }
        }
    }

    public abstract class MethodInfo : MethodBase
    {
        public abstract Type ReturnType { get; }
        public abstract ParameterInfo ReturnParameter { get; }
        public abstract MethodInfo MakeGenericMethod(params Type[] typeArguments);
        public abstract MethodInfo GetGenericMethodDefinition();

        /// <summary>The method this one overrides at the root of its virtual chain (itself for a new slot).</summary>
        public abstract MethodInfo GetBaseDefinition();
    }

    public abstract class ConstructorInfo : MethodBase
    {
    }

    public abstract class FieldInfo : MemberInfo
    {
        public abstract Type FieldType { get; }
        public abstract RuntimeFieldAttributes Attributes { get; }
        public bool IsStatic => (Attributes & RuntimeFieldAttributes.Static) != 0;
        public bool IsLiteral => (Attributes & RuntimeFieldAttributes.Literal) != 0;
        public bool IsInitOnly => (Attributes & RuntimeFieldAttributes.InitOnly) != 0;
        public bool IsPublic => (Attributes & RuntimeFieldAttributes.FieldAccessMask) == RuntimeFieldAttributes.Public;
        public bool IsPrivate => (Attributes & RuntimeFieldAttributes.FieldAccessMask) == RuntimeFieldAttributes.Private;

        /// <summary>Value of a literal (const) field.</summary>
        public abstract object GetRawConstantValue();

        /// <summary>The initial data of a field with an RVA (array initializers), countBytes long.</summary>
        public abstract byte[] GetRvaData(int countBytes);

        public override string ToString() => FieldType.ToString() + " " + Name;
    }

    public abstract class PropertyInfo : MemberInfo
    {
        public abstract Type PropertyType { get; }
        public abstract MethodInfo GetGetMethod(bool nonPublic);
        public abstract MethodInfo GetSetMethod(bool nonPublic);
        public MethodInfo GetGetMethod() => GetGetMethod(false);
        public MethodInfo GetSetMethod() => GetSetMethod(false);
        public abstract ParameterInfo[] GetIndexParameters();
        public bool CanRead => GetGetMethod(true) != null;
        public bool CanWrite => GetSetMethod(true) != null;
    }

    public abstract class ParameterInfo
    {
        public abstract Type ParameterType { get; }
        public abstract string Name { get; }
        public abstract int Position { get; }
        public abstract RuntimeParameterAttributes Attributes { get; }
        public abstract MemberInfo Member { get; }
        public bool IsOut => (Attributes & RuntimeParameterAttributes.Out) != 0;
        public bool IsIn => (Attributes & RuntimeParameterAttributes.In) != 0;
        public override string ToString() => ParameterType + " " + Name;
    }

    public abstract class MethodBody
    {
        public abstract byte[] GetILAsByteArray();
        public abstract IList<LocalVariableInfo> LocalVariables { get; }
        public abstract IList<ExceptionHandlingClause> ExceptionHandlingClauses { get; }
    }

    public class LocalVariableInfo
    {
        internal LocalVariableInfo(Type type, int index)
        {
            LocalType = type;
            LocalIndex = index;
        }

        public Type LocalType { get; }
        public int LocalIndex { get; }
        public override string ToString() => LocalType + " (" + LocalIndex + ")";
    }

    public class ExceptionHandlingClause
    {
        internal ExceptionHandlingClause(RuntimeExceptionHandlingClauseOptions flags, int tryOffset, int tryLength,
            int handlerOffset, int handlerLength, int filterOffset, Type catchType)
        {
            Flags = flags;
            TryOffset = tryOffset;
            TryLength = tryLength;
            HandlerOffset = handlerOffset;
            HandlerLength = handlerLength;
            m_filterOffset = filterOffset;
            m_catchType = catchType;
        }

        private readonly int m_filterOffset;
        private readonly Type m_catchType;

        public RuntimeExceptionHandlingClauseOptions Flags { get; }
        public int TryOffset { get; }
        public int TryLength { get; }
        public int HandlerOffset { get; }
        public int HandlerLength { get; }

        public int FilterOffset => Flags == RuntimeExceptionHandlingClauseOptions.Filter
            ? m_filterOffset : throw new InvalidOperationException("Not a filter clause.");

        public Type CatchType => Flags == RuntimeExceptionHandlingClauseOptions.Clause
            ? m_catchType : throw new InvalidOperationException("Not a typed catch clause.");
    }

    public class CustomAttributeData
    {
        internal CustomAttributeData(ConstructorInfo ctor, IList<CustomAttributeTypedArgument> args)
        {
            Constructor = ctor;
            ConstructorArguments = args;
        }

        public ConstructorInfo Constructor { get; }
        public IList<CustomAttributeTypedArgument> ConstructorArguments { get; }
    }

    public struct CustomAttributeTypedArgument
    {
        internal CustomAttributeTypedArgument(Type type, object value)
        {
            ArgumentType = type;
            Value = value;
        }

        public Type ArgumentType { get; }

        /// <summary>Boxed primitive, string, LMR Type, or a list of arguments for an array.</summary>
        public object Value { get; }
    }

    public abstract class Assembly
    {
        public abstract AssemblyName GetName();
        public string FullName => GetName().FullName;
        public abstract string Location { get; }
        public abstract Module ManifestModule { get; }
        public abstract Module[] GetModules();
        public abstract Module GetModule(string name);
        public abstract Type GetType(string name, bool throwOnError, bool ignoreCase);
        public Type GetType(string name) => GetType(name, false, false);
        public Type GetType(string name, bool throwOnError) => GetType(name, throwOnError, false);
        public abstract Type[] GetTypes();
        public abstract MethodInfo EntryPoint { get; }
        public abstract AssemblyName[] GetReferencedAssemblies();
        public abstract IList<CustomAttributeData> GetCustomAttributesData();
        public override string ToString() => FullName;
    }

    public abstract class Module
    {
        public abstract Assembly Assembly { get; }
        public abstract string Name { get; }
        public abstract string ScopeName { get; }
        public abstract string FullyQualifiedName { get; }
        public abstract Guid ModuleVersionId { get; }
        public abstract int MetadataToken { get; }
        public abstract Type GetType(string className, bool throwOnError, bool ignoreCase);
        public Type GetType(string className) => GetType(className, false, false);
        public abstract Type[] GetTypes();

        // Tokens are read in the generic context given (the type and method arguments of the
        // method whose IL holds them); the context may be null for tokens without generics.
        public abstract Type ResolveType(int metadataToken, Type[] genericTypeArguments, Type[] genericMethodArguments);
        public abstract MethodBase ResolveMethod(int metadataToken, Type[] genericTypeArguments, Type[] genericMethodArguments);
        public abstract FieldInfo ResolveField(int metadataToken, Type[] genericTypeArguments, Type[] genericMethodArguments);
        public abstract MemberInfo ResolveMember(int metadataToken, Type[] genericTypeArguments, Type[] genericMethodArguments);
        public abstract string ResolveString(int metadataToken);
        public Type ResolveType(int metadataToken) => ResolveType(metadataToken, null, null);
        public MethodBase ResolveMethod(int metadataToken) => ResolveMethod(metadataToken, null, null);
        public FieldInfo ResolveField(int metadataToken) => ResolveField(metadataToken, null, null);
        public MemberInfo ResolveMember(int metadataToken) => ResolveMember(metadataToken, null, null);
        public override string ToString() => ScopeName;
    }

    /// <summary>Name of an assembly: a copy of System.Reflection.AssemblyName's data.</summary>
    public sealed class AssemblyName
    {
        private readonly System.Reflection.AssemblyName m_name;

        public AssemblyName() { m_name = new System.Reflection.AssemblyName(); }
        public AssemblyName(string assemblyName) { m_name = new System.Reflection.AssemblyName(assemblyName); }
        public AssemblyName(System.Reflection.AssemblyName name) { m_name = (System.Reflection.AssemblyName)name.Clone(); }

        public string Name { get => m_name.Name; set => m_name.Name = value; }
        public Version Version { get => m_name.Version; set => m_name.Version = value; }
        public CultureInfo CultureInfo { get => m_name.CultureInfo; set => m_name.CultureInfo = value; }
        public string CultureName => m_name.CultureInfo?.Name;
        public string CodeBase { get => m_name.CodeBase; set => m_name.CodeBase = value; }
        public System.Reflection.AssemblyNameFlags Flags { get => m_name.Flags; set => m_name.Flags = value; }
        public string FullName => m_name.FullName;

        public ProcessorArchitecture ProcessorArchitecture
        {
            get => (ProcessorArchitecture)m_name.ProcessorArchitecture;
            set => m_name.ProcessorArchitecture = (System.Reflection.ProcessorArchitecture)value;
        }

        public AssemblyContentType ContentType => (AssemblyContentType)m_name.ContentType;

        public byte[] GetPublicKey() => m_name.GetPublicKey();
        public void SetPublicKey(byte[] publicKey) => m_name.SetPublicKey(publicKey);
        public byte[] GetPublicKeyToken() => m_name.GetPublicKeyToken();
        public AssemblyName Clone() => new AssemblyName(m_name);
        public override string ToString() => FullName;

        /// <summary>
        /// True when an assembly with the definition's name satisfies the reference: same simple
        /// name, and the same culture and public key token where the reference gives them.
        /// </summary>
        public static bool ReferenceMatchesDefinition(AssemblyName reference, AssemblyName definition)
        {
            if (reference == null || definition == null) return false;
            // Culture and public key token also decide the result below, whereas
            // System.Reflection.AssemblyName.ReferenceMatchesDefinition on .NET Core compares only
            // the simple names.
            if (!string.Equals(reference.Name, definition.Name, StringComparison.OrdinalIgnoreCase)) return false;
            string refCulture = reference.CultureName;
            if (!string.IsNullOrEmpty(refCulture) && !string.Equals(refCulture, definition.CultureName ?? "", StringComparison.OrdinalIgnoreCase))
                return false;
            byte[] refToken = reference.GetPublicKeyToken();
            byte[] defToken = definition.GetPublicKeyToken();
            if (refToken != null && refToken.Length > 0 && defToken != null && defToken.Length > 0)
            {
                if (refToken.Length != defToken.Length) return false;
                for (int i = 0; i < refToken.Length; i++)
                    if (refToken[i] != defToken[i]) return false;
            }
            return true;
        }
    }

    /// <summary>Helpers over metadata types.</summary>
    public static class TypeExtensions
    {
        /// <summary>The TypeCode of a host (runtime) type.</summary>
        public static TypeCode GetTypeCode(System.Type type) => System.Type.GetTypeCode(type);

        /// <summary>The TypeInfo of a host (runtime) type.</summary>
        public static System.Reflection.TypeInfo GetTypeInfo(System.Type type) => System.Reflection.IntrospectionExtensions.GetTypeInfo(type);
    }

    public static class COMExceptionExtensions
    {
        /// <summary>The HRESULT the exception carries.</summary>
        public static int GetErrorCode(this COMException e) => e.ErrorCode;
    }
}
