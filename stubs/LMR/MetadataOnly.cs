/*
 * Stand-in for the Microsoft.MetadataReader part of Visual Studio's LMR metadata reader, which
 * NuGet does not serve: opening metadata files (MetadataDispenser), building assemblies of a type
 * universe (AssemblyFactory) and the metadata-only modules, types and members behind the
 * Microsoft.VisualStudio.Debugger.Metadata model. Each universe gets one
 * System.Reflection.MetadataLoadContext whose assembly references are resolved by the universe;
 * the LMR objects wrap that context's types and members, one wrapper per entity, so LMR objects
 * compare by reference. Token resolution, RVA data and method-impl lookups read the metadata
 * directly with System.Reflection.Metadata.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Reflection.Adds;
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;
using System.Reflection.PortableExecutable;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Debugger.Metadata;
using Assembly = Microsoft.VisualStudio.Debugger.Metadata.Assembly;
using AssemblyName = Microsoft.VisualStudio.Debugger.Metadata.AssemblyName;
using BindingFlags = Microsoft.VisualStudio.Debugger.Metadata.BindingFlags;
using ConstructorInfo = Microsoft.VisualStudio.Debugger.Metadata.ConstructorInfo;
using CustomAttributeData = Microsoft.VisualStudio.Debugger.Metadata.CustomAttributeData;
using CustomAttributeTypedArgument = Microsoft.VisualStudio.Debugger.Metadata.CustomAttributeTypedArgument;
using ExceptionHandlingClause = Microsoft.VisualStudio.Debugger.Metadata.ExceptionHandlingClause;
using FieldInfo = Microsoft.VisualStudio.Debugger.Metadata.FieldInfo;
using InterfaceMapping = Microsoft.VisualStudio.Debugger.Metadata.InterfaceMapping;
using LocalVariableInfo = Microsoft.VisualStudio.Debugger.Metadata.LocalVariableInfo;
using MemberInfo = Microsoft.VisualStudio.Debugger.Metadata.MemberInfo;
using MethodBase = Microsoft.VisualStudio.Debugger.Metadata.MethodBase;
using MethodBody = Microsoft.VisualStudio.Debugger.Metadata.MethodBody;
using MethodInfo = Microsoft.VisualStudio.Debugger.Metadata.MethodInfo;
using Module = Microsoft.VisualStudio.Debugger.Metadata.Module;
using ParameterInfo = Microsoft.VisualStudio.Debugger.Metadata.ParameterInfo;
using PropertyInfo = Microsoft.VisualStudio.Debugger.Metadata.PropertyInfo;
using R = System.Reflection;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Microsoft.MetadataReader
{
    /// <summary>Opens metadata files.</summary>
    public class MetadataDispenser
    {
        /// <summary>Opens the PE file at path (its whole image is read into memory).</summary>
        public MetadataFile OpenFileAsFileMapping(string path) => new MetadataFileAndRvaResolver(File.ReadAllBytes(path), path);

        public MetadataFile OpenFromByteArray(byte[] image) => new MetadataFileAndRvaResolver(image, null);

        /// <summary>Copies size bytes of an image from memory; owner is kept alive with the file.</summary>
        public MetadataFile OpenFromNativeMemory(IntPtr memory, int size, object owner)
        {
            var bytes = new byte[size];
            Marshal.Copy(memory, bytes, 0, size);
            return new MetadataFileAndRvaResolver(bytes, null) { Owner = owner };
        }
    }

    /// <summary>Makes the reflection objects of a universe; hosts may derive to cache or adapt them.</summary>
    public interface IReflectionFactory
    {
        /// <summary>The generic parameter a GenericParam token of the module names.</summary>
        Type CreateTypeVariable(MetadataOnlyModule module, Token token);
    }

    /// <summary>The factory that makes the plain metadata-only objects.</summary>
    public class ReflectionFactory : IReflectionFactory
    {
        public virtual Type CreateTypeVariable(MetadataOnlyModule module, Token token) => module.ResolveGenericParameter(token);

        /// <summary>Forgets what was read from module (its metadata changed or it went away).</summary>
        public virtual void RemoveModuleFromCache(Module module) => (module as MetadataOnlyModule)?.ClearCaches();
    }

    /// <summary>A function pointer type (method*), built from its return and parameter types.</summary>
    public class MetadataOnlyFunctionPointerType : Type
    {
        private readonly Type m_returnType;
        private readonly List<Type> m_parameterTypes;

        public MetadataOnlyFunctionPointerType(Type returnType, List<Type> parameterTypes)
        {
            m_returnType = returnType;
            m_parameterTypes = parameterTypes;
        }

        public override CorElementType GetCorElementType() => CorElementType.ELEMENT_TYPE_FNPTR;
        public override Type GetFunctionReturnType() => m_returnType;
        public override Type[] GetFunctionArgumentTypes() => m_parameterTypes.ToArray();

        public override bool IsFunctionPointer => true;
        public override string Name => m_returnType.Name + "(" + string.Join(", ", m_parameterTypes.Select(t => t.Name)) + ")*";
        public override string FullName => m_returnType.FullName + "(" + string.Join(", ", m_parameterTypes.Select(t => t.FullName)) + ")*";
        public override string Namespace => null;
        public override string AssemblyQualifiedName => FullName;
        public override Type DeclaringType => null;
        public override int MetadataToken => 0;
        public override Module Module => m_returnType.Module;
        public override Assembly Assembly => m_returnType.Assembly;
        public override Type BaseType => null;
        public override R.TypeAttributes Attributes => R.TypeAttributes.Public;
        public override bool IsValueType => false;
        public override bool IsEnum => false;
        public override bool IsPrimitive => false;
        public override bool IsArray => false;
        public override bool IsPointer => false;
        public override bool IsByRef => false;
        public override bool IsGenericType => false;
        public override bool IsGenericTypeDefinition => false;
        public override bool IsGenericParameter => false;
        public override int GenericParameterPosition => throw new InvalidOperationException();
        public override MethodBase DeclaringMethod => null;
        public override bool ContainsGenericParameters => m_returnType.ContainsGenericParameters || m_parameterTypes.Any(t => t.ContainsGenericParameters);
        public override StructLayoutAttribute StructLayoutAttribute => null;
        public override IList<CustomAttributeData> GetCustomAttributesData() => new CustomAttributeData[0];
        public override Type GetElementType() => null;
        public override int GetArrayRank() => throw new ArgumentException("Not an array type.");
        public override Type[] GetGenericArguments() => new Type[0];
        public override Type GetGenericTypeDefinition() => throw new InvalidOperationException();
        public override Type[] GetGenericParameterConstraints() => throw new InvalidOperationException();
        public override Type MakeGenericType(params Type[] typeArguments) => throw new InvalidOperationException();
        public override Type MakeArrayType() => throw new NotSupportedException();
        public override Type MakeArrayType(int rank) => throw new NotSupportedException();
        public override Type MakePointerType() => throw new NotSupportedException();
        public override Type MakeByRefType() => throw new NotSupportedException();
        public override Type GetEnumUnderlyingType() => throw new ArgumentException("Not an enum.");
        public override MethodInfo[] GetMethods(BindingFlags bindingAttr) => new MethodInfo[0];
        public override ConstructorInfo[] GetConstructors(BindingFlags bindingAttr) => new ConstructorInfo[0];
        public override FieldInfo[] GetFields(BindingFlags bindingAttr) => new FieldInfo[0];
        public override PropertyInfo[] GetProperties(BindingFlags bindingAttr) => new PropertyInfo[0];
        public override Type[] GetNestedTypes(BindingFlags bindingAttr) => new Type[0];
        public override Type[] GetInterfaces() => new Type[0];
        public override InterfaceMapping GetInterfaceMap(Type interfaceType) => throw new ArgumentException("Not an interface of this type.");
        public override bool IsAssignableFrom(Type c) => Equals(c);

        public override bool Equals(object obj) =>
            obj is MetadataOnlyFunctionPointerType f && f.m_returnType.Equals(m_returnType) && f.m_parameterTypes.SequenceEqual(m_parameterTypes);

        public override int GetHashCode() => m_returnType.GetHashCode() ^ m_parameterTypes.Count;
    }

    /// <summary>
    /// A type as named by a TypeRef row of a module: it knows the module and token it came from,
    /// and answers everything else from the type the reference resolves to.
    /// </summary>
    public class MetadataOnlyTypeReference : Type
    {
        private Type m_resolved;

        public MetadataOnlyTypeReference(MetadataOnlyModule resolver, Token typeRefToken)
        {
            Resolver = resolver;
            TypeRefToken = typeRefToken;
        }

        /// <summary>The module whose TypeRef this is.</summary>
        public Module Resolver { get; }
        public Token TypeRefToken { get; }
        internal Type Resolved => m_resolved ?? (m_resolved = Resolver.ResolveType(TypeRefToken.Value));

        public override string Name => Resolved.Name;
        public override string FullName => Resolved.FullName;
        public override string Namespace => Resolved.Namespace;
        public override string AssemblyQualifiedName => Resolved.AssemblyQualifiedName;
        public override Type DeclaringType => Resolved.DeclaringType;
        public override int MetadataToken => Resolved.MetadataToken;
        public override Module Module => Resolved.Module;
        public override Assembly Assembly => Resolved.Assembly;
        public override Type BaseType => Resolved.BaseType;
        public override R.TypeAttributes Attributes => Resolved.Attributes;
        public override bool IsValueType => Resolved.IsValueType;
        public override bool IsEnum => Resolved.IsEnum;
        public override bool IsPrimitive => Resolved.IsPrimitive;
        public override bool IsArray => Resolved.IsArray;
        public override bool IsPointer => Resolved.IsPointer;
        public override bool IsByRef => Resolved.IsByRef;
        public override CorElementType GetCorElementType() => Resolved.GetCorElementType();
        public override bool IsGenericType => Resolved.IsGenericType;
        public override bool IsGenericTypeDefinition => Resolved.IsGenericTypeDefinition;
        public override bool IsGenericParameter => Resolved.IsGenericParameter;
        public override int GenericParameterPosition => Resolved.GenericParameterPosition;
        public override MethodBase DeclaringMethod => Resolved.DeclaringMethod;
        public override bool ContainsGenericParameters => Resolved.ContainsGenericParameters;
        public override StructLayoutAttribute StructLayoutAttribute => Resolved.StructLayoutAttribute;
        public override IList<CustomAttributeData> GetCustomAttributesData() => Resolved.GetCustomAttributesData();
        public override Type GetElementType() => Resolved.GetElementType();
        public override int GetArrayRank() => Resolved.GetArrayRank();
        public override Type[] GetGenericArguments() => Resolved.GetGenericArguments();
        public override Type GetGenericTypeDefinition() => Resolved.GetGenericTypeDefinition();
        public override Type[] GetGenericParameterConstraints() => Resolved.GetGenericParameterConstraints();
        public override Type MakeGenericType(params Type[] typeArguments) => Resolved.MakeGenericType(typeArguments);
        public override Type MakeArrayType() => Resolved.MakeArrayType();
        public override Type MakeArrayType(int rank) => Resolved.MakeArrayType(rank);
        public override Type MakePointerType() => Resolved.MakePointerType();
        public override Type MakeByRefType() => Resolved.MakeByRefType();
        public override Type GetEnumUnderlyingType() => Resolved.GetEnumUnderlyingType();
        public override MethodInfo[] GetMethods(BindingFlags bindingAttr) => Resolved.GetMethods(bindingAttr);
        public override ConstructorInfo[] GetConstructors(BindingFlags bindingAttr) => Resolved.GetConstructors(bindingAttr);
        public override FieldInfo[] GetFields(BindingFlags bindingAttr) => Resolved.GetFields(bindingAttr);
        public override PropertyInfo[] GetProperties(BindingFlags bindingAttr) => Resolved.GetProperties(bindingAttr);
        public override Type[] GetNestedTypes(BindingFlags bindingAttr) => Resolved.GetNestedTypes(bindingAttr);
        public override Type[] GetInterfaces() => Resolved.GetInterfaces();
        public override InterfaceMapping GetInterfaceMap(Type interfaceType) => Resolved.GetInterfaceMap(interfaceType);
        public override bool IsAssignableFrom(Type c) => Resolved.IsAssignableFrom(c is MetadataOnlyTypeReference r ? r.Resolved : c);
        public override bool Equals(object obj) => Resolved.Equals(obj is MetadataOnlyTypeReference r ? r.Resolved : obj);
        public override int GetHashCode() => Resolved.GetHashCode();
    }

    /// <summary>Type signatures (ECMA-335 II.23.2.12) encoded with the tokens of one module.</summary>
    public sealed class SignatureHelper
    {
        private readonly byte[] m_signature;

        private SignatureHelper(byte[] signature) { m_signature = signature; }

        /// <summary>
        /// The signature of type as written in module; ArgumentException if a type it names has
        /// neither a definition nor a reference in that module.
        /// </summary>
        public static SignatureHelper GetTypeSigToken(Module module, Type type)
        {
            var builder = new BlobBuilder();
            Encode(new SignatureTypeEncoder(builder), (MetadataOnlyModule)module, LmrContext.Unwrap(type));
            return new SignatureHelper(builder.ToArray());
        }

        public byte[] GetSignature() => (byte[])m_signature.Clone();

        private static void Encode(SignatureTypeEncoder encoder, MetadataOnlyModule module, System.Type type)
        {
            if (type.IsByRef)
            {
                encoder.Builder.WriteByte((byte)SignatureTypeCode.ByReference);
                Encode(encoder, module, type.GetElementType());
            }
            else if (type.IsPointer)
                Encode(encoder.Pointer(), module, type.GetElementType());
            else if (type.IsArray && TypeComparer.IsVector(type))
                Encode(encoder.SZArray(), module, type.GetElementType());
            else if (type.IsArray)
                encoder.Array(e => Encode(e, module, type.GetElementType()), s => s.Shape(type.GetArrayRank(), ImmutableArray<int>.Empty, ImmutableArray<int>.Empty));
            else if (type.IsGenericParameter)
            {
                if (type.DeclaringMethod != null) encoder.GenericMethodTypeParameter(type.GenericParameterPosition);
                else encoder.GenericTypeParameter(type.GenericParameterPosition);
            }
            else if (type.IsConstructedGenericType)
            {
                System.Type[] args = type.GenericTypeArguments;
                GenericTypeArgumentsEncoder argsEncoder = encoder.GenericInstantiation(
                    module.GetTypeHandle(type.GetGenericTypeDefinition()), args.Length, type.IsValueType);
                foreach (System.Type arg in args)
                    Encode(argsEncoder.AddArgument(), module, arg);
            }
            else if (!EncodePrimitive(encoder, module, type))
                encoder.Type(module.GetTypeHandle(type), type.IsValueType);
        }

        private static bool EncodePrimitive(SignatureTypeEncoder encoder, MetadataOnlyModule module, System.Type type)
        {
            CorElementType? elementType = MetadataOnlyType.GetPrimitiveElementType(type, module.Context);
            if (elementType == null)
                return false;
            encoder.Builder.WriteByte((byte)elementType.Value);
            return true;
        }
    }

    /// <summary>Reads assembly names out of metadata.</summary>
    public static class AssemblyNameHelper
    {
        /// <summary>
        /// Name of the assembly defined by token. Read from the file's image when it has one, else
        /// through the importer.
        /// </summary>
        public static AssemblyName GetAssemblyName(IMetadataImport import, Token assemblyToken, MetadataFile file)
        {
            byte[] image = file?.GetImage();
            if (image != null)
                return new AssemblyName(new PEReader(ImmutableArray.Create(image)).GetMetadataReader().GetAssemblyDefinition().GetAssemblyName());

            var assemblyImport = (IMetadataAssemblyImport)import;
            var metadata = new ASSEMBLYMETADATA();
            IntPtr pMetadata = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(ASSEMBLYMETADATA)));
            try
            {
                Marshal.StructureToPtr(metadata, pMetadata, false);
                assemblyImport.GetAssemblyProps(assemblyToken.Value, out IntPtr publicKey, out int publicKeySize, out int hashAlgorithm,
                    null, 0, out int nameLength, pMetadata, out int flags);
                var name = new System.Text.StringBuilder(nameLength);
                assemblyImport.GetAssemblyProps(assemblyToken.Value, out publicKey, out publicKeySize, out hashAlgorithm,
                    name, name.Capacity, out nameLength, pMetadata, out flags);
                metadata = (ASSEMBLYMETADATA)Marshal.PtrToStructure(pMetadata, typeof(ASSEMBLYMETADATA));
                var result = new AssemblyName
                {
                    Name = name.ToString(),
                    Version = new Version(metadata.usMajorVersion, metadata.usMinorVersion, metadata.usBuildNumber, metadata.usRevisionNumber),
                    CultureInfo = System.Globalization.CultureInfo.InvariantCulture,
                    Flags = (R.AssemblyNameFlags)flags,
                };
                if (publicKeySize > 0)
                {
                    var key = new byte[publicKeySize];
                    Marshal.Copy(publicKey, key, 0, publicKeySize);
                    result.SetPublicKey(key);
                }
                return result;
            }
            finally
            {
                Marshal.FreeHGlobal(pMetadata);
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct ASSEMBLYMETADATA
        {
            public ushort usMajorVersion, usMinorVersion, usBuildNumber, usRevisionNumber;
            public IntPtr szLocale;
            public uint cbLocale;
            public IntPtr rProcessor;
            public uint ulProcessor;
            public IntPtr rOS;
            public uint ulOS;
        }
    }

    /// <summary>A reference (assembly, module, type) that the universe could not satisfy.</summary>
    [Serializable]
    public class BaseResolutionFailureException : Exception
    {
        public BaseResolutionFailureException(string message) : base(message) { }
    }

    [Serializable]
    public class AssemblyResolutionFailureException : BaseResolutionFailureException
    {
        public AssemblyResolutionFailureException() : base("Unable to resolve assembly.") { }
        public AssemblyResolutionFailureException(string message) : base(message) { }
    }

    [Serializable]
    public class ModuleResolutionFailureException : BaseResolutionFailureException
    {
        public ModuleResolutionFailureException() : base("Unable to resolve module.") { }
        public ModuleResolutionFailureException(string message) : base(message) { }
    }

    /// <summary>Enumeration handle of the metadata import interfaces.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct HCORENUM
    {
        public IntPtr Value;

        /// <summary>Releases the enumeration, if one was started.</summary>
        public void Close(IMetadataImport2 import)
        {
            if (Value != IntPtr.Zero)
            {
                import.CloseEnum(this);
                Value = IntPtr.Zero;
            }
        }
    }

    /// <summary>
    /// The runtime's unmanaged metadata importer (cor.h), as hosts get it from a debuggee's module;
    /// declared up to the last member the callers use, in vtable order.
    /// </summary>
    [ComImport, Guid("7DAC8207-D3AE-4c75-9B67-92801A497D44"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMetadataImport
    {
        [PreserveSig] void CloseEnum(HCORENUM hEnum);
        void CountEnum(HCORENUM hEnum, out uint count);
        void ResetEnum(HCORENUM hEnum, uint position);
        void EnumTypeDefs(ref HCORENUM phEnum, out int typeDefs, uint cMax, out uint pcTypeDefs);
        void EnumInterfaceImpls(ref HCORENUM phEnum, int td, out int rImpls, uint cMax, out uint pcImpls);
        void EnumTypeRefs(ref HCORENUM phEnum, out int rTypeRefs, uint cMax, out uint pcTypeRefs);
        void FindTypeDefByName([MarshalAs(UnmanagedType.LPWStr)] string szTypeDef, int tkEnclosingClass, out int ptd);
        void GetScopeProps([Out, MarshalAs(UnmanagedType.LPWStr)] System.Text.StringBuilder szName, int cchName, out int pchName, out Guid pmvid);
        void GetModuleFromScope(out int pmd);
        void GetTypeDefProps(int td, [Out, MarshalAs(UnmanagedType.LPWStr)] System.Text.StringBuilder szTypeDef, int cchTypeDef,
            out int pchTypeDef, out R.TypeAttributes pdwTypeDefFlags, out int ptkExtends);
    }

    /// <summary>IMetadataImport2 extends IMetadataImport; the members used sit in the shared prefix.</summary>
    [ComImport, Guid("FCE5EFA0-8BBA-4f8e-A036-8F2022B08466"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMetadataImport2
    {
        [PreserveSig] void CloseEnum(HCORENUM hEnum);
        void CountEnum(HCORENUM hEnum, out uint count);
        void ResetEnum(HCORENUM hEnum, uint position);
        void EnumTypeDefs(ref HCORENUM phEnum, out int typeDefs, uint cMax, out uint pcTypeDefs);
        void EnumInterfaceImpls(ref HCORENUM phEnum, int td, out int rImpls, uint cMax, out uint pcImpls);
        void EnumTypeRefs(ref HCORENUM phEnum, out int rTypeRefs, uint cMax, out uint pcTypeRefs);
        void FindTypeDefByName([MarshalAs(UnmanagedType.LPWStr)] string szTypeDef, int tkEnclosingClass, out int ptd);
        void GetScopeProps([Out, MarshalAs(UnmanagedType.LPWStr)] System.Text.StringBuilder szName, int cchName, out int pchName, out Guid pmvid);
        void GetModuleFromScope(out int pmd);
        void GetTypeDefProps(int td, [Out, MarshalAs(UnmanagedType.LPWStr)] System.Text.StringBuilder szTypeDef, int cchTypeDef,
            out int pchTypeDef, out R.TypeAttributes pdwTypeDefFlags, out int ptkExtends);
    }

    /// <summary>The runtime's assembly-level metadata importer (cor.h), up to GetAssemblyFromScope.</summary>
    [ComImport, Guid("EE62470B-E94B-424e-9B7C-2F00C9249F93"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMetadataAssemblyImport
    {
        void GetAssemblyProps(int mda, out IntPtr ppbPublicKey, out int pcbPublicKey, out int pulHashAlgId,
            [Out, MarshalAs(UnmanagedType.LPWStr)] System.Text.StringBuilder szName, int cchName, out int pchName, IntPtr pMetaData, out int pdwAssemblyFlags);
        void GetAssemblyRefProps(int mdar, out IntPtr ppbPublicKeyOrToken, out int pcbPublicKeyOrToken,
            [Out, MarshalAs(UnmanagedType.LPWStr)] System.Text.StringBuilder szName, int cchName, out int pchName, IntPtr pMetaData,
            out IntPtr ppbHashValue, out int pcbHashValue, out int pdwAssemblyRefFlags);
        void GetFileProps(int mdf, [Out, MarshalAs(UnmanagedType.LPWStr)] System.Text.StringBuilder szName, int cchName, out int pchName,
            out IntPtr ppbHashValue, out int pcbHashValue, out int pdwFileFlags);
        void GetExportedTypeProps(int mdct, [Out, MarshalAs(UnmanagedType.LPWStr)] System.Text.StringBuilder szName, int cchName, out int pchName,
            out int ptkImplementation, out int ptkTypeDef, out int pdwExportedTypeFlags);
        void GetManifestResourceProps(int mdmr, [Out, MarshalAs(UnmanagedType.LPWStr)] System.Text.StringBuilder szName, int cchName, out int pchName,
            out int ptkImplementation, out int pdwOffset, out int pdwResourceFlags);
        void EnumAssemblyRefs(ref HCORENUM phEnum, out int rAssemblyRefs, int cMax, out int pcTokens);
        void EnumFiles(ref HCORENUM phEnum, out int rFiles, int cMax, out int pcTokens);
        void EnumExportedTypes(ref HCORENUM phEnum, out int rExportedTypes, int cMax, out int pcTokens);
        void EnumManifestResources(ref HCORENUM phEnum, out int rManifestResources, int cMax, out int pcTokens);
        [PreserveSig] int GetAssemblyFromScope(out int ptkAssembly);
    }

    /// <summary>Builds assemblies of a universe from metadata files.</summary>
    public static class AssemblyFactory
    {
        public static Assembly CreateAssembly(ITypeUniverse universe, MetadataFile manifestModuleImport,
            IReflectionFactory factory, string manifestFile)
        {
            return CreateAssembly(universe, manifestModuleImport, null, factory, manifestFile, null);
        }

        public static Assembly CreateAssembly(ITypeUniverse universe, MetadataFile manifestModuleImport,
            MetadataFile[] netModuleImports, IReflectionFactory factory, string manifestFile, string[] netModuleFiles)
        {
            return LmrContext.Get(universe).LoadAssembly(manifestModuleImport, netModuleImports, factory, manifestFile, netModuleFiles);
        }
    }

    /// <summary>
    /// Everything one universe has read: its MetadataLoadContext and the one LMR wrapper of each
    /// type, member, module and assembly.
    /// </summary>
    internal sealed class LmrContext
    {
        private static readonly ConditionalWeakTable<ITypeUniverse, LmrContext> s_contexts = new ConditionalWeakTable<ITypeUniverse, LmrContext>();

        internal readonly ITypeUniverse Universe;
        internal R.MetadataLoadContext Loader { get; private set; }
        private readonly Dictionary<R.Assembly, MetadataOnlyAssembly> m_assemblies = new Dictionary<R.Assembly, MetadataOnlyAssembly>();
        private readonly Dictionary<R.Module, MetadataOnlyModule> m_modules = new Dictionary<R.Module, MetadataOnlyModule>();
        private readonly Dictionary<System.Type, MetadataOnlyType> m_types = new Dictionary<System.Type, MetadataOnlyType>(TypeComparer.Exact);
        private readonly Dictionary<MemberKey, object> m_members = new Dictionary<MemberKey, object>();

        private LmrContext(ITypeUniverse universe)
        {
            Universe = universe;
        }

        internal static LmrContext Get(ITypeUniverse universe)
        {
            lock (s_contexts)
            {
                if (s_contexts.TryGetValue(universe, out LmrContext context))
                    return context;
                context = new LmrContext(universe);
                s_contexts.Add(universe, context);
                // The loader asks for the core assembly while it is being built: the universe then
                // loads it through this context (on this thread), whose Loader the resolver has set.
                var loader = new R.MetadataLoadContext(new UniverseResolver(context), "mscorlib");
                context.Loader = loader;
                return context;
            }
        }

        internal Assembly LoadAssembly(MetadataFile manifest, MetadataFile[] netModules, IReflectionFactory factory,
            string manifestFile, string[] netModuleFiles)
        {
            byte[] image = manifest.GetImage();
            if (image == null)
                throw new NotSupportedException("This metadata file holds no image to read: " + manifestFile);
            R.Assembly inner;
            lock (this)
            {
                inner = Loader.LoadFromByteArray(image);
                if (m_assemblies.TryGetValue(inner, out MetadataOnlyAssembly existing))
                    return existing;
            }
            var assembly = new MetadataOnlyAssembly(this, inner, manifestFile ?? manifest.FilePath);
            var module = new MetadataOnlyModule(Universe, manifest, factory, manifestFile);
            module.Attach(this, inner.ManifestModule, assembly);
            assembly.Modules.Add(module);
            if (netModules != null)
            {
                for (int i = 0; i < netModules.Length; i++)
                {
                    string name = netModuleFiles?[i];
                    R.Module innerModule = inner.GetModule(Path.GetFileName(name ?? ""));
                    var netModule = new MetadataOnlyModule(Universe, netModules[i], factory, name);
                    if (innerModule != null)
                        netModule.Attach(this, innerModule, assembly);
                    assembly.Modules.Add(netModule);
                }
            }
            lock (this)
            {
                if (m_assemblies.TryGetValue(inner, out MetadataOnlyAssembly raced))
                    return raced;
                m_assemblies.Add(inner, assembly);
                foreach (MetadataOnlyModule m in assembly.Modules)
                    if (m.Inner != null) m_modules[m.Inner] = m;
            }
            return assembly;
        }

        internal void RegisterModule(MetadataOnlyModule module)
        {
            lock (this) m_modules[module.Inner] = module;
        }

        internal MetadataOnlyAssembly Wrap(R.Assembly assembly)
        {
            if (assembly == null) return null;
            lock (this)
            {
                m_assemblies.TryGetValue(assembly, out MetadataOnlyAssembly result);
                return result;
            }
        }

        internal MetadataOnlyModule Wrap(R.Module module)
        {
            if (module == null) return null;
            lock (this)
            {
                if (m_modules.TryGetValue(module, out MetadataOnlyModule result))
                    return result;
            }
            // A module the loader read on its own: reached only through an assembly it loaded.
            Wrap(module.Assembly);
            lock (this)
            {
                m_modules.TryGetValue(module, out MetadataOnlyModule result);
                return result;
            }
        }

        internal Type Wrap(System.Type type)
        {
            if (type == null) return null;
            lock (this)
            {
                if (!m_types.TryGetValue(type, out MetadataOnlyType result))
                {
                    result = new MetadataOnlyType(this, type);
                    m_types.Add(type, result);
                }
                return result;
            }
        }

        internal Type[] Wrap(System.Type[] types) => Array.ConvertAll(types, t => Wrap(t));

        internal MethodBase Wrap(R.MethodBase method)
        {
            if (method == null) return null;
            // Array methods (Get, Set, Address, .ctor) are made up by the loader and share the nil token.
            int token = method.MetadataToken;
            string synthetic = (token & 0x00FFFFFF) == 0 ? method.Name + "/" + method.GetParameters().Length : null;
            var key = new MemberKey(method.DeclaringType, token,
                method.IsGenericMethod && !method.IsGenericMethodDefinition ? method.GetGenericArguments() : null, synthetic);
            lock (this)
            {
                if (!m_members.TryGetValue(key, out object result))
                {
                    result = method is R.ConstructorInfo c
                        ? (object)new MetadataOnlyConstructorInfo(this, c)
                        : new MetadataOnlyMethodInfo(this, (R.MethodInfo)method);
                    m_members.Add(key, result);
                }
                return (MethodBase)result;
            }
        }

        internal MethodInfo Wrap(R.MethodInfo method) => (MethodInfo)Wrap((R.MethodBase)method);

        internal FieldInfo Wrap(R.FieldInfo field)
        {
            if (field == null) return null;
            var key = new MemberKey(field.DeclaringType, field.MetadataToken, null, null);
            lock (this)
            {
                if (!m_members.TryGetValue(key, out object result))
                    m_members.Add(key, result = new MetadataOnlyFieldInfo(this, field));
                return (FieldInfo)result;
            }
        }

        internal PropertyInfo Wrap(R.PropertyInfo property)
        {
            if (property == null) return null;
            var key = new MemberKey(property.DeclaringType, property.MetadataToken, null, null);
            lock (this)
            {
                if (!m_members.TryGetValue(key, out object result))
                    m_members.Add(key, result = new MetadataOnlyPropertyInfo(this, property));
                return (PropertyInfo)result;
            }
        }

        internal MemberInfo Wrap(R.MemberInfo member)
        {
            switch (member)
            {
                case null: return null;
                case System.Type t: return Wrap(t);
                case R.MethodBase m: return Wrap(m);
                case R.FieldInfo f: return Wrap(f);
                case R.PropertyInfo p: return Wrap(p);
                default: throw new NotSupportedException("Member kind not supported: " + member.MemberType);
            }
        }

        internal IList<CustomAttributeData> Wrap(IList<R.CustomAttributeData> attributes)
        {
            var result = new List<CustomAttributeData>(attributes.Count);
            foreach (R.CustomAttributeData a in attributes)
            {
                result.Add(new CustomAttributeData(
                    (ConstructorInfo)Wrap(a.Constructor),
                    a.ConstructorArguments.Select(Wrap).ToList().AsReadOnly()));
            }
            return result.AsReadOnly();
        }

        private CustomAttributeTypedArgument Wrap(R.CustomAttributeTypedArgument arg)
        {
            object value = arg.Value;
            if (value is System.Type t)
                value = Wrap(t);
            else if (value is IEnumerable<R.CustomAttributeTypedArgument> list)
                value = list.Select(Wrap).ToList().AsReadOnly();
            return new CustomAttributeTypedArgument(Wrap(arg.ArgumentType), value);
        }

        internal static System.Type Unwrap(Type type)
        {
            if (type == null) return null;
            if (type is MetadataOnlyType m) return m.Inner;
            if (type is MetadataOnlyTypeReference r) return Unwrap(r.Resolved);
            throw new NotSupportedException("Not a metadata-only type: " + type);
        }

        internal static System.Type[] Unwrap(Type[] types) => types == null ? null : Array.ConvertAll(types, Unwrap);

        /// <summary>Resolves the loader's assembly references through the universe.</summary>
        private sealed class UniverseResolver : R.MetadataAssemblyResolver
        {
            private readonly LmrContext m_context;

            public UniverseResolver(LmrContext context) { m_context = context; }

            public override R.Assembly Resolve(R.MetadataLoadContext context, R.AssemblyName assemblyName)
            {
                if (m_context.Loader == null)
                    m_context.Loader = context;
                ITypeUniverse universe = m_context.Universe;
                Assembly result = universe.ResolveAssembly(new AssemblyName(assemblyName), false);
                if (result == null && string.Equals(assemblyName.Name, "mscorlib", StringComparison.OrdinalIgnoreCase))
                    result = universe.GetSystemAssembly();
                return (result as MetadataOnlyAssembly)?.Inner;
            }
        }
    }

    /// <summary>
    /// Identity of a member across the loader's copies of it: declaring type, token, instantiation,
    /// and for the loader's made-up members (nil token) their name and arity.
    /// </summary>
    internal struct MemberKey : IEquatable<MemberKey>
    {
        private readonly System.Type m_declaringType;
        private readonly int m_token;
        private readonly System.Type[] m_instantiation;
        private readonly string m_synthetic;

        public MemberKey(System.Type declaringType, int token, System.Type[] instantiation, string synthetic)
        {
            m_declaringType = declaringType;
            m_token = token;
            m_instantiation = instantiation;
            m_synthetic = synthetic;
        }

        public bool Equals(MemberKey other)
        {
            if (m_token != other.m_token || m_synthetic != other.m_synthetic
                || !TypeComparer.Exact.Equals(m_declaringType, other.m_declaringType))
                return false;
            if (m_instantiation == null || other.m_instantiation == null)
                return m_instantiation == other.m_instantiation;
            return TypeComparer.Exact.Equals(m_instantiation, other.m_instantiation);
        }

        public override bool Equals(object obj) => obj is MemberKey k && Equals(k);

        public override int GetHashCode() =>
            m_token * 31 + (m_declaringType == null ? 0 : TypeComparer.Exact.GetHashCode(m_declaringType));
    }

    /// <summary>
    /// Structural equality of the loader's types. The loader makes a new copy of a generic
    /// method's type parameters each time it hands out the method, so those compare by owner and
    /// position. The Loose comparer also takes any two method type parameters of one position as
    /// equal, for matching signatures across overriding methods.
    /// </summary>
    internal sealed class TypeComparer : IEqualityComparer<System.Type>
    {
        public static readonly TypeComparer Exact = new TypeComparer(false);
        public static readonly TypeComparer Loose = new TypeComparer(true);

        private readonly bool m_loose;

        private TypeComparer(bool loose) { m_loose = loose; }

        public bool Equals(System.Type a, System.Type b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (a == null || b == null) return false;
            if (a.IsGenericParameter || b.IsGenericParameter)
            {
                if (!a.IsGenericParameter || !b.IsGenericParameter || a.GenericParameterPosition != b.GenericParameterPosition)
                    return false;
                bool aMethod = a.DeclaringMethod != null, bMethod = b.DeclaringMethod != null;
                if (aMethod != bMethod) return false;
                if (!aMethod) return Equals(a.DeclaringType, b.DeclaringType);
                return m_loose || (a.DeclaringMethod.MetadataToken == b.DeclaringMethod.MetadataToken
                    && Equals(a.DeclaringMethod.DeclaringType, b.DeclaringMethod.DeclaringType));
            }
            if (a.HasElementType || b.HasElementType)
            {
                return a.IsArray == b.IsArray && a.IsPointer == b.IsPointer && a.IsByRef == b.IsByRef
                    && (!a.IsArray || (a.GetArrayRank() == b.GetArrayRank() && IsVector(a) == IsVector(b)))
                    && Equals(a.GetElementType(), b.GetElementType());
            }
            if (a.IsConstructedGenericType || b.IsConstructedGenericType)
            {
                return a.IsConstructedGenericType && b.IsConstructedGenericType
                    && ReferenceEquals(a.GetGenericTypeDefinition(), b.GetGenericTypeDefinition())
                    && Equals(a.GenericTypeArguments, b.GenericTypeArguments);
            }
            return false;
        }

        public bool Equals(System.Type[] a, System.Type[] b)
        {
            if (a.Length != b.Length) return false;
            for (int i = 0; i < a.Length; i++)
                if (!Equals(a[i], b[i])) return false;
            return true;
        }

        internal static bool IsVector(System.Type t) => t.IsArray && t.Name.EndsWith("[]", StringComparison.Ordinal);

        public int GetHashCode(System.Type t)
        {
            if (t.IsGenericParameter)
                return t.GenericParameterPosition * 17 + (t.DeclaringMethod != null ? 1 : 2);
            if (t.HasElementType)
                return GetHashCode(t.GetElementType()) * 7 + (t.IsArray ? t.GetArrayRank() : t.IsPointer ? 100 : 200);
            if (t.IsConstructedGenericType)
            {
                int h = RuntimeHelpers.GetHashCode(t.GetGenericTypeDefinition());
                foreach (System.Type arg in t.GenericTypeArguments)
                    h = h * 31 + GetHashCode(arg);
                return h;
            }
            return RuntimeHelpers.GetHashCode(t);
        }
    }

    internal sealed class MetadataOnlyAssembly : Assembly, IDisposable
    {
        private readonly LmrContext m_context;
        private readonly string m_location;
        private R.AssemblyName m_name;

        public MetadataOnlyAssembly(LmrContext context, R.Assembly inner, string location)
        {
            m_context = context;
            Inner = inner;
            m_location = location;
        }

        internal R.Assembly Inner { get; }
        internal List<MetadataOnlyModule> Modules { get; } = new List<MetadataOnlyModule>();

        public override AssemblyName GetName() => new AssemblyName(m_name ?? (m_name = Inner.GetName()));
        public override string Location => m_location;
        public override Module ManifestModule => Modules[0];
        public override Module[] GetModules() => Modules.ToArray();
        public override Module GetModule(string name) =>
            Modules.Find(m => string.Equals(m.ScopeName, name, StringComparison.OrdinalIgnoreCase) || string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase));
        public override Type GetType(string name, bool throwOnError, bool ignoreCase) => m_context.Wrap(Inner.GetType(name, throwOnError, ignoreCase));
        public override Type[] GetTypes() => m_context.Wrap(Inner.GetTypes());
        public override MethodInfo EntryPoint => m_context.Wrap(Inner.EntryPoint);
        public override AssemblyName[] GetReferencedAssemblies() => Array.ConvertAll(Inner.GetReferencedAssemblies(), n => new AssemblyName(n));
        public override IList<CustomAttributeData> GetCustomAttributesData() => m_context.Wrap(Inner.GetCustomAttributesData());

        // The loader keeps one copy per assembly name, so a second open of the same file yields
        // this object again; disposing it leaves the shared copy usable.
        void IDisposable.Dispose() { }
    }

    /// <summary>A module read from a metadata file, with its own token resolution.</summary>
    public class MetadataOnlyModule : Module, IDisposable
    {
        private readonly string m_fileName;
        private LmrContext m_context;
        private MetadataOnlyAssembly m_assembly;
        private System.Reflection.Metadata.MetadataReader m_reader;
        private Dictionary<int, System.Type> m_typeDefs;
        private readonly Dictionary<int, object> m_resolved = new Dictionary<int, object>();
        private readonly Dictionary<ContextKey, object> m_resolvedInContext = new Dictionary<ContextKey, object>();

        public MetadataOnlyModule(ITypeUniverse universe, MetadataFile file, string fileName)
            : this(universe, file, new ReflectionFactory(), fileName)
        {
        }

        public MetadataOnlyModule(ITypeUniverse universe, MetadataFile file, IReflectionFactory factory, string fileName)
        {
            AssemblyResolver = universe;
            RawMetadata = file;
            Factory = factory;
            m_fileName = fileName;
        }

        /// <summary>The universe this module belongs to.</summary>
        public ITypeUniverse AssemblyResolver { get; }
        public MetadataFile RawMetadata { get; private set; }
        public object RawImport => RawMetadata.RawImport;
        public IReflectionFactory Factory { get; }
        internal R.Module Inner { get; private set; }

        internal void Attach(LmrContext context, R.Module inner, MetadataOnlyAssembly assembly)
        {
            m_context = context;
            Inner = inner;
            m_assembly = assembly;
        }

        /// <summary>Joins a module opened on its own (a netmodule) to the assembly that lists it.</summary>
        public void SetContainingAssembly(Assembly assembly)
        {
            var owner = (MetadataOnlyAssembly)assembly;
            foreach (MetadataOnlyModule m in owner.Modules)
            {
                if (m.Inner != null && string.Equals(m.Inner.ScopeName, Path.GetFileName(m_fileName), StringComparison.OrdinalIgnoreCase))
                {
                    Attach(m.m_context, m.Inner, owner);
                    return;
                }
            }
            LmrContext context = LmrContext.Get(AssemblyResolver);
            R.Module inner = owner.Inner.GetModule(Path.GetFileName(m_fileName));
            if (inner == null)
                throw new ArgumentException("Module " + m_fileName + " is not part of " + owner.FullName);
            Attach(context, inner, owner);
            context.RegisterModule(this);
        }

        /// <summary>Takes a new image for a module that changed while it was loaded.</summary>
        public void UpdateDynamicModule(MetadataFile file)
        {
            lock (m_resolved)
            {
                RawMetadata = file;
                ClearCaches();
            }
        }

        internal void ClearCaches()
        {
            lock (m_resolved)
            {
                m_reader = null;
                m_typeDefs = null;
                m_resolved.Clear();
                m_resolvedInContext.Clear();
            }
        }

        public void Dispose() => RawMetadata.Dispose();

        public override Assembly Assembly => m_assembly;
        public override string Name => m_fileName != null ? Path.GetFileName(m_fileName) : Inner?.Name;
        public override string ScopeName => Inner?.ScopeName ?? Path.GetFileName(m_fileName);
        public override string FullyQualifiedName => m_fileName;
        public override Guid ModuleVersionId => Inner.ModuleVersionId;
        public override int MetadataToken => Inner.MetadataToken;
        public override Type GetType(string className, bool throwOnError, bool ignoreCase) => m_context.Wrap(Inner.GetType(className, throwOnError, ignoreCase));
        public override Type[] GetTypes() => m_context.Wrap(Inner.GetTypes());

        internal System.Reflection.Metadata.MetadataReader Reader
        {
            get
            {
                if (m_reader == null)
                {
                    if (RawMetadata is MetadataFileAndRvaResolver file)
                        m_reader = file.PEReader.GetMetadataReader();
                    else if (RawMetadata.GetImage() is byte[] image)
                        m_reader = new PEReader(ImmutableArray.Create(image)).GetMetadataReader();
                    else
                        throw new NotSupportedException("This module's metadata file holds no image to read.");
                }
                return m_reader;
            }
        }

        public override string ResolveString(int metadataToken) =>
            Reader.GetUserString(MetadataTokens.UserStringHandle(metadataToken));

        public override Type ResolveType(int metadataToken, Type[] genericTypeArguments, Type[] genericMethodArguments) =>
            m_context.Wrap(ResolveTypeInner(metadataToken, new GenericContext(genericTypeArguments, genericMethodArguments)));

        public override MethodBase ResolveMethod(int metadataToken, Type[] genericTypeArguments, Type[] genericMethodArguments) =>
            m_context.Wrap(ResolveMethodInner(metadataToken, new GenericContext(genericTypeArguments, genericMethodArguments)));

        /// <summary>
        /// A token that names a method or another member gets through ResolveMemberInner and then
        /// fails on this cast with InvalidCastException. System.Reflection's Module.ResolveField
        /// throws ArgumentException for a token that is not a field.
        /// </summary>
        public override FieldInfo ResolveField(int metadataToken, Type[] genericTypeArguments, Type[] genericMethodArguments) =>
            m_context.Wrap((R.FieldInfo)ResolveMemberInner(metadataToken, new GenericContext(genericTypeArguments, genericMethodArguments)));

        public override MemberInfo ResolveMember(int metadataToken, Type[] genericTypeArguments, Type[] genericMethodArguments)
        {
            var context = new GenericContext(genericTypeArguments, genericMethodArguments);
            switch ((TokenType)(metadataToken & unchecked((int)0xFF000000)))
            {
                case TokenType.TypeDef:
                case TokenType.TypeRef:
                case TokenType.TypeSpec:
                    return m_context.Wrap(ResolveTypeInner(metadataToken, context));
                default:
                    return m_context.Wrap(ResolveMemberInner(metadataToken, context));
            }
        }

        private bool Cached(int token, GenericContext context, out object value)
        {
            lock (m_resolved)
            {
                if (context.IsEmpty)
                    return m_resolved.TryGetValue(token, out value);
                return m_resolvedInContext.TryGetValue(new ContextKey(token, context), out value);
            }
        }

        private T Cache<T>(int token, GenericContext context, T value)
        {
            if (value != null)
            {
                lock (m_resolved)
                {
                    if (context.IsEmpty)
                        m_resolved[token] = value;
                    else
                        m_resolvedInContext[new ContextKey(token, context)] = value;
                }
            }
            return value;
        }

        /// <summary>A token read in a generic context.</summary>
        private struct ContextKey : IEquatable<ContextKey>
        {
            private readonly int m_token;
            private readonly System.Type[] m_typeArgs;
            private readonly System.Type[] m_methodArgs;

            public ContextKey(int token, GenericContext context)
            {
                m_token = token;
                m_typeArgs = context.TypeArgs ?? System.Type.EmptyTypes;
                m_methodArgs = context.MethodArgs ?? System.Type.EmptyTypes;
            }

            public bool Equals(ContextKey other) => m_token == other.m_token
                && TypeComparer.Exact.Equals(m_typeArgs, other.m_typeArgs) && TypeComparer.Exact.Equals(m_methodArgs, other.m_methodArgs);

            public override bool Equals(object obj) => obj is ContextKey k && Equals(k);

            public override int GetHashCode()
            {
                int h = m_token;
                foreach (System.Type t in m_typeArgs) h = h * 31 + TypeComparer.Exact.GetHashCode(t);
                foreach (System.Type t in m_methodArgs) h = h * 37 + TypeComparer.Exact.GetHashCode(t);
                return h;
            }
        }

        internal System.Type ResolveTypeInner(int token, GenericContext context)
        {
            if (Cached(token, context, out object found)) return (System.Type)found;
            System.Type result;
            EntityHandle handle = MetadataTokens.EntityHandle(token);
            switch (handle.Kind)
            {
                case HandleKind.TypeDefinition:
                    result = GetTypeDef(token);
                    break;
                case HandleKind.TypeReference:
                    result = ResolveTypeRef((TypeReferenceHandle)handle);
                    break;
                case HandleKind.TypeSpecification:
                    result = Reader.GetTypeSpecification((TypeSpecificationHandle)handle).DecodeSignature(new SignatureTypeProvider(this), context);
                    break;
                default:
                    throw new ArgumentException("Token " + token.ToString("x8") + " is not a type token.");
            }
            return Cache(token, context, result);
        }

        private System.Type GetTypeDef(int token)
        {
            if (m_typeDefs == null)
            {
                var map = new Dictionary<int, System.Type>();
                foreach (System.Type t in Inner.GetTypes())
                    map[t.MetadataToken] = t;
                m_typeDefs = map;
            }
            if (m_typeDefs.TryGetValue(token, out System.Type result))
                return result;
            // <Module> is not among the types the loader lists.
            return Inner.GetType(Reader.GetString(Reader.GetTypeDefinition((TypeDefinitionHandle)MetadataTokens.EntityHandle(token)).Name));
        }

        private System.Type ResolveTypeRef(TypeReferenceHandle handle)
        {
            TypeReference typeRef = Reader.GetTypeReference(handle);
            string name = Reader.GetString(typeRef.Name);
            string ns = Reader.GetString(typeRef.Namespace);
            string fullName = ns.Length == 0 ? name : ns + "." + name;
            EntityHandle scope = typeRef.ResolutionScope;
            switch (scope.Kind)
            {
                case HandleKind.TypeReference:
                    System.Type outer = ResolveTypeInner(MetadataTokens.GetToken(scope), GenericContext.Empty);
                    return outer.GetNestedType(name, R.BindingFlags.Public | R.BindingFlags.NonPublic);
                case HandleKind.AssemblyReference:
                    R.AssemblyName refName = Reader.GetAssemblyReference((AssemblyReferenceHandle)scope).GetAssemblyName();
                    Assembly target = AssemblyResolver.ResolveAssembly(new AssemblyName(refName), false);
                    if (target == null)
                        throw new AssemblyResolutionFailureException("Unable to resolve assembly " + refName.FullName);
                    return ((MetadataOnlyAssembly)target).Inner.GetType(fullName, true);
                case HandleKind.ModuleReference:
                    string moduleName = Reader.GetString(Reader.GetModuleReference((ModuleReferenceHandle)scope).Name);
                    return m_assembly.Inner.GetModule(moduleName).GetType(fullName, true);
                default:
                    return Inner.GetType(fullName, true);
            }
        }

        /// <summary>
        /// A field token fails this cast with InvalidCastException, whereas System.Reflection's
        /// Module.ResolveMethod throws ArgumentException for a token that is not a method.
        /// </summary>
        internal R.MethodBase ResolveMethodInner(int token, GenericContext context) =>
            (R.MethodBase)ResolveMemberInner(token, context);

        private R.MemberInfo ResolveMemberInner(int token, GenericContext context)
        {
            if (Cached(token, context, out object found)) return (R.MemberInfo)found;
            R.MemberInfo result;
            EntityHandle handle = MetadataTokens.EntityHandle(token);
            switch (handle.Kind)
            {
                case HandleKind.MethodDefinition:
                {
                    TypeDefinitionHandle owner = Reader.GetMethodDefinition((MethodDefinitionHandle)handle).GetDeclaringType();
                    result = FindByToken(GetTypeDef(MetadataTokens.GetToken(owner)), token);
                    break;
                }
                case HandleKind.FieldDefinition:
                {
                    TypeDefinitionHandle owner = Reader.GetFieldDefinition((FieldDefinitionHandle)handle).GetDeclaringType();
                    result = FindByToken(GetTypeDef(MetadataTokens.GetToken(owner)), token);
                    break;
                }
                case HandleKind.MemberReference:
                    result = ResolveMemberRef((MemberReferenceHandle)handle, context);
                    break;
                case HandleKind.MethodSpecification:
                {
                    MethodSpecification spec = Reader.GetMethodSpecification((MethodSpecificationHandle)handle);
                    var method = (R.MethodInfo)ResolveMemberInner(MetadataTokens.GetToken(spec.Method), context);
                    ImmutableArray<System.Type> args = spec.DecodeSignature(new SignatureTypeProvider(this), context);
                    result = method.MakeGenericMethod(args.ToArray());
                    break;
                }
                default:
                    throw new ArgumentException("Token " + token.ToString("x8") + " is not a member token.");
            }
            return Cache(token, context, result);
        }

        internal const R.BindingFlags AllDeclared = R.BindingFlags.Public | R.BindingFlags.NonPublic
            | R.BindingFlags.Instance | R.BindingFlags.Static | R.BindingFlags.DeclaredOnly;

        internal static R.MemberInfo FindByToken(System.Type type, int token)
        {
            if ((token & 0xFF000000) == 0x04000000)
                return type.GetFields(AllDeclared).FirstOrDefault(f => f.MetadataToken == token);
            return (R.MemberInfo)type.GetMethods(AllDeclared).FirstOrDefault(m => m.MetadataToken == token)
                ?? type.GetConstructors(AllDeclared).FirstOrDefault(m => m.MetadataToken == token);
        }

        private R.MemberInfo ResolveMemberRef(MemberReferenceHandle handle, GenericContext context)
        {
            MemberReference memberRef = Reader.GetMemberReference(handle);
            string name = Reader.GetString(memberRef.Name);
            EntityHandle parent = memberRef.Parent;
            if (parent.Kind == HandleKind.MethodDefinition)
                return ResolveMemberInner(MetadataTokens.GetToken(parent), context);
            System.Type type = parent.Kind == HandleKind.ModuleReference
                ? null : ResolveTypeInner(MetadataTokens.GetToken(parent), context);
            if (type == null)
                throw new NotSupportedException("Member references to other modules' globals are not supported: " + name);

            if (memberRef.GetKind() == MemberReferenceKind.Field)
            {
                for (System.Type t = type; t != null; t = t.BaseType)
                {
                    R.FieldInfo field = t.GetField(name, AllDeclared);
                    if (field != null) return field;
                }
                throw new MissingFieldException(type.FullName, name);
            }

            var provider = new SignatureTypeProvider(this);
            for (System.Type t = type; t != null; t = t.BaseType)
            {
                R.MethodBase[] candidates = name == ".ctor" || name == ".cctor"
                    ? t.GetConstructors(AllDeclared).Where(c => c.Name == name).ToArray<R.MethodBase>()
                    : t.GetMethods(AllDeclared).Where(m => m.Name == name).ToArray<R.MethodBase>();
                if (t.IsArray)
                {
                    // Array methods (Get, Set, Address, .ctor) are made up by the runtime: match by arity.
                    int arity = memberRef.DecodeMethodSignature(provider, GenericContext.Empty.WithTypeArgs(t)).RequiredParameterCount;
                    R.MethodBase byArity = candidates.FirstOrDefault(c => c.GetParameters().Length == arity);
                    if (byArity != null) return byArity;
                    continue;
                }
                // Compare on the generic definition, whose signatures still hold the type parameters.
                System.Type definition = t.IsConstructedGenericType ? t.GetGenericTypeDefinition() : t;
                foreach (R.MethodBase candidate in candidates)
                {
                    R.MethodBase declared = t == definition ? candidate : FindByToken(definition, candidate.MetadataToken) as R.MethodBase;
                    if (declared != null && SignatureMatches(memberRef, provider, definition, declared))
                        return candidate;
                }
            }
            throw new MissingMethodException(type.FullName, name);
        }

        private bool SignatureMatches(MemberReference memberRef, SignatureTypeProvider provider, System.Type definition, R.MethodBase candidate)
        {
            System.Type[] methodArgs = candidate.IsGenericMethod ? candidate.GetGenericArguments() : System.Type.EmptyTypes;
            var context = new GenericContext(definition.IsGenericTypeDefinition ? definition.GetGenericArguments() : System.Type.EmptyTypes, methodArgs);
            BlobReader blob = Reader.GetBlobReader(memberRef.Signature);
            SignatureHeader header = blob.ReadSignatureHeader();
            int genericCount = header.IsGeneric ? blob.ReadCompressedInteger() : 0;
            if (genericCount != methodArgs.Length) return false;
            if (header.IsInstance == candidate.IsStatic) return false;
            MethodSignature<System.Type> signature = memberRef.DecodeMethodSignature(provider, context);
            R.ParameterInfo[] parameters = candidate.GetParameters();
            if (signature.RequiredParameterCount != parameters.Length) return false;
            for (int i = 0; i < parameters.Length; i++)
                if (!TypeComparer.Exact.Equals(signature.ParameterTypes[i], parameters[i].ParameterType))
                    return false;
            return !(candidate is R.MethodInfo m) || TypeComparer.Exact.Equals(signature.ReturnType, m.ReturnType);
        }

        /// <summary>The MethodImpl rows of a type definition: (body, declaration) tokens.</summary>
        internal IEnumerable<KeyValuePair<int, int>> GetMethodImpls(int typeDefToken)
        {
            TypeDefinition def = Reader.GetTypeDefinition((TypeDefinitionHandle)MetadataTokens.EntityHandle(typeDefToken));
            foreach (MethodImplementationHandle h in def.GetMethodImplementations())
            {
                MethodImplementation impl = Reader.GetMethodImplementation(h);
                yield return new KeyValuePair<int, int>(MetadataTokens.GetToken(impl.MethodBody), MetadataTokens.GetToken(impl.MethodDeclaration));
            }
        }

        /// <summary>The interfaces a type definition lists itself (its InterfaceImpl rows).</summary>
        internal IEnumerable<System.Type> GetInterfaceImpls(int typeDefToken, GenericContext context)
        {
            TypeDefinition def = Reader.GetTypeDefinition((TypeDefinitionHandle)MetadataTokens.EntityHandle(typeDefToken));
            foreach (InterfaceImplementationHandle h in def.GetInterfaceImplementations())
                yield return ResolveTypeInner(MetadataTokens.GetToken(Reader.GetInterfaceImplementation(h).Interface), context);
        }

        /// <summary>The generic parameter a GenericParam token names.</summary>
        internal Type ResolveGenericParameter(Token token)
        {
            GenericParameter parameter = Reader.GetGenericParameter(MetadataTokens.GenericParameterHandle(token.Index));
            EntityHandle parent = parameter.Parent;
            System.Type[] args = parent.Kind == HandleKind.TypeDefinition
                ? GetTypeDef(MetadataTokens.GetToken(parent)).GetGenericArguments()
                : ResolveMethodInner(MetadataTokens.GetToken(parent), GenericContext.Empty).GetGenericArguments();
            return m_context.Wrap(args[parameter.Index]);
        }

        /// <summary>The TypeDef of this module, or a TypeRef of it, that names type.</summary>
        internal EntityHandle GetTypeHandle(System.Type type)
        {
            if (type.Module.Equals(Inner))
                return MetadataTokens.EntityHandle(type.MetadataToken);
            foreach (TypeReferenceHandle h in Reader.TypeReferences)
            {
                TypeReference typeRef = Reader.GetTypeReference(h);
                if (Reader.GetString(typeRef.Name) != type.Name || Reader.GetString(typeRef.Namespace) != (type.DeclaringType != null ? "" : type.Namespace ?? ""))
                    continue;
                System.Type resolved;
                try { resolved = ResolveTypeInner(MetadataTokens.GetToken(h), GenericContext.Empty); }
                catch (Exception e) when (e is BaseResolutionFailureException || e is TypeLoadException || e is FileNotFoundException) { continue; }
                if (ReferenceEquals(resolved, type))
                    return h;
            }
            throw new ArgumentException("Type " + type.FullName + " is not referenced from module " + ScopeName + ".");
        }

        internal int GetFieldRva(int fieldToken) =>
            Reader.GetFieldDefinition((FieldDefinitionHandle)MetadataTokens.EntityHandle(fieldToken)).GetRelativeVirtualAddress();

        internal System.Type CoreType(string name) => m_context.Loader.CoreAssembly.GetType(name, true);

        internal LmrContext Context => m_context;
    }

    /// <summary>The type and method arguments signatures are read in.</summary>
    internal struct GenericContext
    {
        public static readonly GenericContext Empty = new GenericContext(null, (System.Type[])null);

        public readonly System.Type[] TypeArgs;
        public readonly System.Type[] MethodArgs;

        public GenericContext(Type[] typeArgs, Type[] methodArgs)
            : this(LmrContext.Unwrap(typeArgs), LmrContext.Unwrap(methodArgs))
        {
        }

        public GenericContext(System.Type[] typeArgs, System.Type[] methodArgs)
        {
            TypeArgs = typeArgs;
            MethodArgs = methodArgs;
        }

        public bool IsEmpty => (TypeArgs == null || TypeArgs.Length == 0) && (MethodArgs == null || MethodArgs.Length == 0);

        public GenericContext WithTypeArgs(System.Type type) =>
            new GenericContext(type.IsConstructedGenericType ? type.GenericTypeArguments : System.Type.EmptyTypes, MethodArgs);
    }

    /// <summary>Reads signatures into the loader's types.</summary>
    internal sealed class SignatureTypeProvider : ISignatureTypeProvider<System.Type, GenericContext>
    {
        private readonly MetadataOnlyModule m_module;

        public SignatureTypeProvider(MetadataOnlyModule module) { m_module = module; }

        public System.Type GetPrimitiveType(PrimitiveTypeCode typeCode)
        {
            switch (typeCode)
            {
                case PrimitiveTypeCode.Boolean: return m_module.CoreType("System.Boolean");
                case PrimitiveTypeCode.Byte: return m_module.CoreType("System.Byte");
                case PrimitiveTypeCode.SByte: return m_module.CoreType("System.SByte");
                case PrimitiveTypeCode.Char: return m_module.CoreType("System.Char");
                case PrimitiveTypeCode.Int16: return m_module.CoreType("System.Int16");
                case PrimitiveTypeCode.UInt16: return m_module.CoreType("System.UInt16");
                case PrimitiveTypeCode.Int32: return m_module.CoreType("System.Int32");
                case PrimitiveTypeCode.UInt32: return m_module.CoreType("System.UInt32");
                case PrimitiveTypeCode.Int64: return m_module.CoreType("System.Int64");
                case PrimitiveTypeCode.UInt64: return m_module.CoreType("System.UInt64");
                case PrimitiveTypeCode.Single: return m_module.CoreType("System.Single");
                case PrimitiveTypeCode.Double: return m_module.CoreType("System.Double");
                case PrimitiveTypeCode.IntPtr: return m_module.CoreType("System.IntPtr");
                case PrimitiveTypeCode.UIntPtr: return m_module.CoreType("System.UIntPtr");
                case PrimitiveTypeCode.Object: return m_module.CoreType("System.Object");
                case PrimitiveTypeCode.String: return m_module.CoreType("System.String");
                case PrimitiveTypeCode.TypedReference: return m_module.CoreType("System.TypedReference");
                case PrimitiveTypeCode.Void: return m_module.CoreType("System.Void");
                default: throw new BadImageFormatException("Unknown primitive type " + typeCode);
            }
        }

        public System.Type GetTypeFromDefinition(System.Reflection.Metadata.MetadataReader reader, TypeDefinitionHandle handle, byte rawTypeKind) =>
            m_module.ResolveTypeInner(MetadataTokens.GetToken(handle), GenericContext.Empty);

        public System.Type GetTypeFromReference(System.Reflection.Metadata.MetadataReader reader, TypeReferenceHandle handle, byte rawTypeKind) =>
            m_module.ResolveTypeInner(MetadataTokens.GetToken(handle), GenericContext.Empty);

        public System.Type GetTypeFromSpecification(System.Reflection.Metadata.MetadataReader reader, GenericContext context, TypeSpecificationHandle handle, byte rawTypeKind) =>
            m_module.ResolveTypeInner(MetadataTokens.GetToken(handle), context);

        public System.Type GetSZArrayType(System.Type elementType) => elementType.MakeArrayType();
        public System.Type GetArrayType(System.Type elementType, ArrayShape shape) => elementType.MakeArrayType(shape.Rank);
        public System.Type GetByReferenceType(System.Type elementType) => elementType.MakeByRefType();
        public System.Type GetPointerType(System.Type elementType) => elementType.MakePointerType();
        public System.Type GetPinnedType(System.Type elementType) => elementType;
        public System.Type GetModifiedType(System.Type modifier, System.Type unmodifiedType, bool isRequired) => unmodifiedType;
        public System.Type GetFunctionPointerType(MethodSignature<System.Type> signature) => m_module.CoreType("System.IntPtr");
        public System.Type GetGenericInstantiation(System.Type genericType, ImmutableArray<System.Type> typeArguments) =>
            genericType.MakeGenericType(typeArguments.ToArray());

        public System.Type GetGenericTypeParameter(GenericContext context, int index)
        {
            if (context.TypeArgs == null || index >= context.TypeArgs.Length)
                throw new ArgumentException("Type parameter !" + index + " has no argument in this context.");
            return context.TypeArgs[index];
        }

        public System.Type GetGenericMethodParameter(GenericContext context, int index)
        {
            if (context.MethodArgs == null || index >= context.MethodArgs.Length)
                throw new ArgumentException("Method type parameter !!" + index + " has no argument in this context.");
            return context.MethodArgs[index];
        }
    }

    internal sealed class MetadataOnlyType : Type
    {
        private readonly LmrContext m_context;

        public MetadataOnlyType(LmrContext context, System.Type inner)
        {
            m_context = context;
            Inner = inner;
        }

        internal System.Type Inner { get; }

        public override string Name => Inner.Name;
        public override string FullName => Inner.FullName;
        public override string Namespace => Inner.Namespace;
        public override string AssemblyQualifiedName => Inner.AssemblyQualifiedName;
        public override Type DeclaringType => m_context.Wrap(Inner.DeclaringType);
        public override int MetadataToken => Inner.MetadataToken;
        public override Module Module => m_context.Wrap(Inner.Module);
        public override Assembly Assembly => m_context.Wrap(Inner.Assembly);
        public override Type BaseType => m_context.Wrap(Inner.BaseType);
        public override R.TypeAttributes Attributes => Inner.Attributes;
        public override bool IsValueType => Inner.IsValueType;
        public override bool IsEnum => Inner.IsEnum;
        public override bool IsPrimitive => Inner.IsPrimitive;
        public override bool IsArray => Inner.IsArray;
        public override bool IsPointer => Inner.IsPointer;
        public override bool IsByRef => Inner.IsByRef;
        public override bool IsGenericType => Inner.IsGenericType;
        public override bool IsGenericTypeDefinition => Inner.IsGenericTypeDefinition;
        public override bool IsGenericParameter => Inner.IsGenericParameter;
        public override int GenericParameterPosition => Inner.GenericParameterPosition;
        public override MethodBase DeclaringMethod => m_context.Wrap(Inner.DeclaringMethod);
        public override bool ContainsGenericParameters => Inner.ContainsGenericParameters;
        public override StructLayoutAttribute StructLayoutAttribute => Inner.StructLayoutAttribute;
        public override IList<CustomAttributeData> GetCustomAttributesData() => m_context.Wrap(Inner.GetCustomAttributesData());

        public override CorElementType GetCorElementType()
        {
            if (Inner.IsByRef) return CorElementType.ELEMENT_TYPE_BYREF;
            if (Inner.IsPointer) return CorElementType.ELEMENT_TYPE_PTR;
            if (Inner.IsArray) return TypeComparer.IsVector(Inner) ? CorElementType.ELEMENT_TYPE_SZARRAY : CorElementType.ELEMENT_TYPE_ARRAY;
            if (Inner.IsGenericParameter) return Inner.DeclaringMethod != null ? CorElementType.ELEMENT_TYPE_MVAR : CorElementType.ELEMENT_TYPE_VAR;
            return GetPrimitiveElementType(Inner, m_context)
                ?? (Inner.IsValueType ? CorElementType.ELEMENT_TYPE_VALUETYPE : CorElementType.ELEMENT_TYPE_CLASS);
        }

        /// <summary>The element type of a core library type that signatures write as one byte (Int32, String, Object...).</summary>
        internal static CorElementType? GetPrimitiveElementType(System.Type type, LmrContext context)
        {
            if (type.DeclaringType != null || type.Namespace != "System" || type.IsGenericType
                || !ReferenceEquals(type.Assembly, context.Loader.CoreAssembly))
                return null;
            switch (type.Name)
            {
                case "Void": return CorElementType.ELEMENT_TYPE_VOID;
                case "Boolean": return CorElementType.ELEMENT_TYPE_BOOLEAN;
                case "Char": return CorElementType.ELEMENT_TYPE_CHAR;
                case "SByte": return CorElementType.ELEMENT_TYPE_I1;
                case "Byte": return CorElementType.ELEMENT_TYPE_U1;
                case "Int16": return CorElementType.ELEMENT_TYPE_I2;
                case "UInt16": return CorElementType.ELEMENT_TYPE_U2;
                case "Int32": return CorElementType.ELEMENT_TYPE_I4;
                case "UInt32": return CorElementType.ELEMENT_TYPE_U4;
                case "Int64": return CorElementType.ELEMENT_TYPE_I8;
                case "UInt64": return CorElementType.ELEMENT_TYPE_U8;
                case "Single": return CorElementType.ELEMENT_TYPE_R4;
                case "Double": return CorElementType.ELEMENT_TYPE_R8;
                case "IntPtr": return CorElementType.ELEMENT_TYPE_I;
                case "UIntPtr": return CorElementType.ELEMENT_TYPE_U;
                case "String": return CorElementType.ELEMENT_TYPE_STRING;
                case "Object": return CorElementType.ELEMENT_TYPE_OBJECT;
                case "TypedReference": return CorElementType.ELEMENT_TYPE_TYPEDBYREF;
                default: return null;
            }
        }

        public override Type GetElementType() => m_context.Wrap(Inner.GetElementType());
        public override int GetArrayRank() => Inner.GetArrayRank();
        public override Type[] GetGenericArguments() => m_context.Wrap(Inner.GetGenericArguments());
        public override Type GetGenericTypeDefinition() => m_context.Wrap(Inner.GetGenericTypeDefinition());
        public override Type[] GetGenericParameterConstraints() => m_context.Wrap(Inner.GetGenericParameterConstraints());
        public override Type MakeGenericType(params Type[] typeArguments) => m_context.Wrap(Inner.MakeGenericType(LmrContext.Unwrap(typeArguments)));
        public override Type MakeArrayType() => m_context.Wrap(Inner.MakeArrayType());
        public override Type MakeArrayType(int rank) => m_context.Wrap(Inner.MakeArrayType(rank));
        public override Type MakePointerType() => m_context.Wrap(Inner.MakePointerType());
        public override Type MakeByRefType() => m_context.Wrap(Inner.MakeByRefType());
        public override Type GetEnumUnderlyingType() => m_context.Wrap(Inner.GetEnumUnderlyingType());

        public override MethodInfo[] GetMethods(BindingFlags bindingAttr) =>
            Array.ConvertAll(Inner.GetMethods((R.BindingFlags)bindingAttr), m => m_context.Wrap(m));
        public override ConstructorInfo[] GetConstructors(BindingFlags bindingAttr) =>
            Array.ConvertAll(Inner.GetConstructors((R.BindingFlags)bindingAttr), m => (ConstructorInfo)m_context.Wrap(m));
        public override FieldInfo[] GetFields(BindingFlags bindingAttr) =>
            Array.ConvertAll(Inner.GetFields((R.BindingFlags)bindingAttr), f => m_context.Wrap(f));
        public override PropertyInfo[] GetProperties(BindingFlags bindingAttr) =>
            Array.ConvertAll(Inner.GetProperties((R.BindingFlags)bindingAttr), p => m_context.Wrap(p));
        public override Type[] GetNestedTypes(BindingFlags bindingAttr) => m_context.Wrap(Inner.GetNestedTypes((R.BindingFlags)bindingAttr));
        public override Type[] GetInterfaces() => m_context.Wrap(Inner.GetInterfaces());
        public override bool IsAssignableFrom(Type c) => c != null && Inner.IsAssignableFrom(LmrContext.Unwrap(c));

        /// <summary>
        /// If the type does not implement the interface, a map is still returned, with null entries
        /// in TargetMethods. System.Reflection's GetInterfaceMap throws ArgumentException in that
        /// case.
        /// </summary>
        public override InterfaceMapping GetInterfaceMap(Type interfaceType)
        {
            System.Type iface = LmrContext.Unwrap(interfaceType);
            R.MethodInfo[] interfaceMethods = iface.GetMethods(R.BindingFlags.Public | R.BindingFlags.NonPublic | R.BindingFlags.Instance | R.BindingFlags.DeclaredOnly);
            var targets = new R.MethodInfo[interfaceMethods.Length];
            bool fListed = false;
            for (System.Type t = Inner; t != null; t = t.BaseType)
            {
                System.Type definition = t.IsConstructedGenericType ? t.GetGenericTypeDefinition() : t;
                var module = (MetadataOnlyModule)m_context.Wrap(definition.Module);
                var context = new GenericContext(t.IsGenericType ? t.GetGenericArguments() : null, (System.Type[])null);
                // Explicit implementations (MethodImpl rows) first.
                foreach (KeyValuePair<int, int> impl in module.GetMethodImpls(definition.MetadataToken))
                {
                    R.MethodBase declaration = module.ResolveMethodInner(impl.Value, context);
                    for (int i = 0; i < interfaceMethods.Length; i++)
                    {
                        if (targets[i] == null && declaration.MetadataToken == interfaceMethods[i].MetadataToken
                            && TypeComparer.Exact.Equals(declaration.DeclaringType, iface))
                            targets[i] = (R.MethodInfo)FindByToken(t, module.ResolveMethodInner(impl.Key, context).MetadataToken);
                    }
                }
                // Then public virtual methods of the same name and signature, once a type lists the interface itself
                // (one that only inherits it keeps its base's map; its overrides are found by the caller's dispatch).
                fListed = fListed || module.GetInterfaceImpls(definition.MetadataToken, context).Any(d => iface.IsAssignableFrom(d));
                if (!fListed) continue;
                R.MethodInfo[] declared = t.GetMethods(R.BindingFlags.Public | R.BindingFlags.Instance | R.BindingFlags.DeclaredOnly);
                for (int i = 0; i < interfaceMethods.Length; i++)
                {
                    if (targets[i] == null)
                        targets[i] = declared.FirstOrDefault(m => m.IsVirtual && m.Name == interfaceMethods[i].Name && SameSignature(m, interfaceMethods[i]));
                }
            }
            return new InterfaceMapping
            {
                InterfaceMethods = Array.ConvertAll(interfaceMethods, m => m_context.Wrap(m)),
                TargetMethods = Array.ConvertAll(targets, m => m_context.Wrap(m)),
            };
        }

        private static R.MemberInfo FindByToken(System.Type type, int token) => MetadataOnlyModule.FindByToken(type, token);

        /// <summary>Same parameter and return types; method type parameters match by position.</summary>
        internal static bool SameSignature(R.MethodInfo a, R.MethodInfo b)
        {
            if (a.IsGenericMethod != b.IsGenericMethod
                || (a.IsGenericMethod && a.GetGenericArguments().Length != b.GetGenericArguments().Length))
                return false;
            R.ParameterInfo[] pa = a.GetParameters(), pb = b.GetParameters();
            if (pa.Length != pb.Length) return false;
            for (int i = 0; i < pa.Length; i++)
                if (!TypeComparer.Loose.Equals(pa[i].ParameterType, pb[i].ParameterType)) return false;
            return TypeComparer.Loose.Equals(a.ReturnType, b.ReturnType);
        }
    }

    internal sealed class MetadataOnlyParameterInfo : ParameterInfo
    {
        private readonly LmrContext m_context;
        private readonly R.ParameterInfo m_inner;
        private readonly MemberInfo m_member;

        public MetadataOnlyParameterInfo(LmrContext context, R.ParameterInfo inner, MemberInfo member)
        {
            m_context = context;
            m_inner = inner;
            m_member = member;
        }

        public override Type ParameterType => m_context.Wrap(m_inner.ParameterType);
        public override string Name => m_inner.Name;
        public override int Position => m_inner.Position;
        public override R.ParameterAttributes Attributes => m_inner.Attributes;
        public override MemberInfo Member => m_member;
    }

    /// <summary>Shared parts of methods and constructors.</summary>
    internal static class MethodCommon
    {
        public static ParameterInfo[] GetParameters(LmrContext context, R.MethodBase inner, MethodBase owner, ref ParameterInfo[] cache)
        {
            if (cache == null)
                cache = Array.ConvertAll(inner.GetParameters(), p => (ParameterInfo)new MetadataOnlyParameterInfo(context, p, owner));
            return (ParameterInfo[])cache.Clone();
        }

        public static MethodBody GetMethodBody(LmrContext context, R.MethodBase inner)
        {
            R.MethodBody body = inner.GetMethodBody();
            return body == null ? null : new MetadataOnlyMethodBody(context, body);
        }
    }

    internal sealed class MetadataOnlyMethodInfo : MethodInfo
    {
        private readonly LmrContext m_context;
        private readonly R.MethodInfo m_inner;
        private ParameterInfo[] m_parameters;

        public MetadataOnlyMethodInfo(LmrContext context, R.MethodInfo inner)
        {
            m_context = context;
            m_inner = inner;
        }

        public override string Name => m_inner.Name;
        public override Type DeclaringType => m_context.Wrap(m_inner.DeclaringType);
        public override int MetadataToken => m_inner.MetadataToken;
        public override Module Module => m_context.Wrap(m_inner.Module);
        public override R.MethodAttributes Attributes => m_inner.Attributes;
        public override R.CallingConventions CallingConvention => m_inner.CallingConvention;
        public override ParameterInfo[] GetParameters() => MethodCommon.GetParameters(m_context, m_inner, this, ref m_parameters);
        public override R.MethodImplAttributes GetMethodImplementationFlags() => m_inner.MethodImplementationFlags;
        public override MethodBody GetMethodBody() => MethodCommon.GetMethodBody(m_context, m_inner);
        public override bool IsGenericMethod => m_inner.IsGenericMethod;
        public override bool IsGenericMethodDefinition => m_inner.IsGenericMethodDefinition;
        public override bool ContainsGenericParameters => m_inner.ContainsGenericParameters;
        public override Type[] GetGenericArguments() => m_context.Wrap(m_inner.GetGenericArguments());
        public override IList<CustomAttributeData> GetCustomAttributesData() => m_context.Wrap(m_inner.GetCustomAttributesData());
        public override Type ReturnType => m_context.Wrap(m_inner.ReturnType);
        public override ParameterInfo ReturnParameter => new MetadataOnlyParameterInfo(m_context, m_inner.ReturnParameter, this);
        public override MethodInfo MakeGenericMethod(params Type[] typeArguments) => m_context.Wrap(m_inner.MakeGenericMethod(LmrContext.Unwrap(typeArguments)));
        public override MethodInfo GetGenericMethodDefinition() => m_context.Wrap(m_inner.GetGenericMethodDefinition());

        /// <summary>
        /// The override chain is followed only by matching name and signature through the base
        /// types. A method that overrides through a MethodImpl row under another name is therefore
        /// not found. System.Reflection's GetBaseDefinition follows the runtime's method slots
        /// instead.
        /// </summary>
        public override MethodInfo GetBaseDefinition()
        {
            R.MethodInfo current = m_inner;
            while (current.IsVirtual && (current.Attributes & R.MethodAttributes.NewSlot) == 0)
            {
                R.MethodInfo overridden = null;
                for (System.Type t = current.DeclaringType.BaseType; t != null && overridden == null; t = t.BaseType)
                {
                    overridden = t.GetMethods(MetadataOnlyModule.AllDeclared & ~R.BindingFlags.Static)
                        .FirstOrDefault(m => m.IsVirtual && m.Name == current.Name && MetadataOnlyType.SameSignature(m, current));
                }
                if (overridden == null) break;
                current = overridden;
            }
            if (current.IsGenericMethod && !current.IsGenericMethodDefinition)
                current = current.GetGenericMethodDefinition();
            return m_context.Wrap(current);
        }

        public override string ToString() => m_inner.ToString();
    }

    internal sealed class MetadataOnlyConstructorInfo : ConstructorInfo
    {
        private readonly LmrContext m_context;
        private readonly R.ConstructorInfo m_inner;
        private ParameterInfo[] m_parameters;

        public MetadataOnlyConstructorInfo(LmrContext context, R.ConstructorInfo inner)
        {
            m_context = context;
            m_inner = inner;
        }

        public override string Name => m_inner.Name;
        public override Type DeclaringType => m_context.Wrap(m_inner.DeclaringType);
        public override int MetadataToken => m_inner.MetadataToken;
        public override Module Module => m_context.Wrap(m_inner.Module);
        public override R.MethodAttributes Attributes => m_inner.Attributes;
        public override R.CallingConventions CallingConvention => m_inner.CallingConvention;
        public override ParameterInfo[] GetParameters() => MethodCommon.GetParameters(m_context, m_inner, this, ref m_parameters);
        public override R.MethodImplAttributes GetMethodImplementationFlags() => m_inner.MethodImplementationFlags;
        public override MethodBody GetMethodBody() => MethodCommon.GetMethodBody(m_context, m_inner);
        public override bool IsGenericMethod => false;
        public override bool IsGenericMethodDefinition => false;
        public override bool ContainsGenericParameters => m_inner.ContainsGenericParameters;
        public override Type[] GetGenericArguments() => new Type[0];
        public override IList<CustomAttributeData> GetCustomAttributesData() => m_context.Wrap(m_inner.GetCustomAttributesData());
        public override string ToString() => m_inner.ToString();
    }

    internal sealed class MetadataOnlyFieldInfo : FieldInfo
    {
        private readonly LmrContext m_context;
        private readonly R.FieldInfo m_inner;

        public MetadataOnlyFieldInfo(LmrContext context, R.FieldInfo inner)
        {
            m_context = context;
            m_inner = inner;
        }

        public override string Name => m_inner.Name;
        public override Type DeclaringType => m_context.Wrap(m_inner.DeclaringType);
        public override int MetadataToken => m_inner.MetadataToken;
        public override Module Module => m_context.Wrap(m_inner.Module);
        public override Type FieldType => m_context.Wrap(m_inner.FieldType);
        public override R.FieldAttributes Attributes => m_inner.Attributes;
        public override object GetRawConstantValue() => m_inner.GetRawConstantValue();
        public override IList<CustomAttributeData> GetCustomAttributesData() => m_context.Wrap(m_inner.GetCustomAttributesData());

        public override byte[] GetRvaData(int countBytes)
        {
            var module = (MetadataOnlyModule)Module;
            return module.RawMetadata.ReadRva(module.GetFieldRva(MetadataToken), countBytes);
        }
    }

    internal sealed class MetadataOnlyPropertyInfo : PropertyInfo
    {
        private readonly LmrContext m_context;
        private readonly R.PropertyInfo m_inner;

        public MetadataOnlyPropertyInfo(LmrContext context, R.PropertyInfo inner)
        {
            m_context = context;
            m_inner = inner;
        }

        public override string Name => m_inner.Name;
        public override Type DeclaringType => m_context.Wrap(m_inner.DeclaringType);
        public override int MetadataToken => m_inner.MetadataToken;
        public override Module Module => m_context.Wrap(m_inner.Module);
        public override Type PropertyType => m_context.Wrap(m_inner.PropertyType);
        public override MethodInfo GetGetMethod(bool nonPublic) => m_context.Wrap(m_inner.GetGetMethod(nonPublic));
        public override MethodInfo GetSetMethod(bool nonPublic) => m_context.Wrap(m_inner.GetSetMethod(nonPublic));
        public override ParameterInfo[] GetIndexParameters() =>
            Array.ConvertAll(m_inner.GetIndexParameters(), p => (ParameterInfo)new MetadataOnlyParameterInfo(m_context, p, this));
        public override IList<CustomAttributeData> GetCustomAttributesData() => m_context.Wrap(m_inner.GetCustomAttributesData());
    }

    internal sealed class MetadataOnlyMethodBody : MethodBody
    {
        private readonly LmrContext m_context;
        private readonly R.MethodBody m_inner;
        private IList<LocalVariableInfo> m_locals;
        private IList<ExceptionHandlingClause> m_clauses;

        public MetadataOnlyMethodBody(LmrContext context, R.MethodBody inner)
        {
            m_context = context;
            m_inner = inner;
        }

        public override byte[] GetILAsByteArray() => m_inner.GetILAsByteArray();

        public override IList<LocalVariableInfo> LocalVariables =>
            m_locals ?? (m_locals = m_inner.LocalVariables
                .Select(l => new LocalVariableInfo(m_context.Wrap(l.LocalType), l.LocalIndex)).ToList().AsReadOnly());

        public override IList<ExceptionHandlingClause> ExceptionHandlingClauses =>
            m_clauses ?? (m_clauses = m_inner.ExceptionHandlingClauses
                .Select(c => new ExceptionHandlingClause(c.Flags, c.TryOffset, c.TryLength, c.HandlerOffset, c.HandlerLength,
                    c.Flags == R.ExceptionHandlingClauseOptions.Filter ? c.FilterOffset : 0,
                    c.Flags == R.ExceptionHandlingClauseOptions.Clause ? m_context.Wrap(c.CatchType) : null))
                .ToList().AsReadOnly());
    }
}
