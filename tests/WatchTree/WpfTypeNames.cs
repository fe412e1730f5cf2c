using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;

namespace Tests.WatchTree
{
    /// <summary>
    /// Mono has no PresentationFramework or PresentationCore, so a class loads there only if none of its fields
    /// or virtual methods names a WPF type of theirs (JsonDebugProperty.GetGlyph returns an Image,
    /// ISearchOrchestrator takes an IntelliSearchBox, JsonSerializationEngine keeps a progress window), though
    /// the code the tests run uses none of them. When mono asks for those two assemblies, this hands it ones
    /// made at run time that hold, empty, each of their types DebuggerShared names, with its base types as the
    /// .NET reference assemblies give them.
    /// </summary>
    internal static class WpfTypeNames
    {
        private static readonly string[] Missing = { "PresentationFramework", "PresentationCore" };
        private static readonly object Gate = new object();
        private static Dictionary<string, Assembly> made;

        // Once, as the test assembly loads: a class that reaches PresentationCore for DebuggerShared before this
        // leaves that reference unresolved for the rest of the run (mono remembers it), whatever test comes next.
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void RegisterBeforeAnyTest() => Register();

        public static void Register()
        {
            lock (Gate)
            {
                if (made != null) return;
                made = new Dictionary<string, Assembly>();
                AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
                {
                    lock (Gate)
                    {
                        var name = new AssemblyName(args.Name).Name;
                        if (!Missing.Contains(name)) return null;
                        if (made.Count == 0) Make();
                        return made[name];
                    }
                };
            }
        }

        private static void Make()
        {
            using (var reference = new MetadataLoadContext(new PathAssemblyResolver(Directory.GetFiles(Views.XamlViewCheck.ReferenceAssembliesDirectory(), "*.dll")), "mscorlib"))
                Make(reference);
        }

        private static void Make(MetadataLoadContext reference)
        {
            var modules = new Dictionary<Assembly, ModuleBuilder>();
            var types = new Dictionary<Type, Type>();
            foreach (var name in Missing)
            {
                var assembly = reference.LoadFromAssemblyName(name);
                var builder = AppDomain.CurrentDomain.DefineDynamicAssembly(assembly.GetName(), AssemblyBuilderAccess.Run);
                modules[assembly] = builder.DefineDynamicModule(name);
                made[name] = builder;
            }

            Type Runtime(Type type)
            {
                if (type == null) return null;
                if (!modules.TryGetValue(type.Assembly, out var module))
                    return Type.GetType(type.AssemblyQualifiedName) ?? (type.IsValueType ? typeof(ValueType) : typeof(object));
                if (types.TryGetValue(type, out var done)) return done;
                if (type.IsEnum)
                {
                    var enumBuilder = module.DefineEnum(type.FullName, TypeAttributes.Public, Type.GetType(Enum.GetUnderlyingType(type).FullName));
                    return types[type] = enumBuilder.CreateType();
                }
                var attributes = TypeAttributes.Public | (type.IsInterface ? TypeAttributes.Interface | TypeAttributes.Abstract : type.IsSealed ? TypeAttributes.Sealed : 0);
                // A delegate's stand-in is a plain class: MulticastDelegate has no default constructor to derive from.
                var baseType = type.IsInterface || type.BaseType.FullName == "System.MulticastDelegate" ? null : Runtime(type.BaseType);
                return types[type] = module.DefineType(type.FullName, attributes, baseType).CreateType();
            }

            using (var pe = new PEReader(File.OpenRead(typeof(DebuggerShared.Visualizer.SemanticPosition).Assembly.Location)))
            {
                var metadata = pe.GetMetadataReader();
                foreach (var handle in metadata.TypeReferences)
                {
                    var typeRef = metadata.GetTypeReference(handle);
                    if (typeRef.ResolutionScope.Kind != HandleKind.AssemblyReference) continue;
                    var scope = metadata.GetString(metadata.GetAssemblyReference((AssemblyReferenceHandle)typeRef.ResolutionScope).Name);
                    if (!Missing.Contains(scope)) continue;
                    var type = reference.LoadFromAssemblyName(scope).GetType(metadata.GetString(typeRef.Namespace) + "." + metadata.GetString(typeRef.Name));
                    if (type != null && !type.IsGenericTypeDefinition) Runtime(type);
                }
            }
        }
    }
}

namespace System.Runtime.CompilerServices
{
    /// <summary>.NET Framework 4.8 lacks the attribute that marks a module initializer; the compiler needs only its name.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}
