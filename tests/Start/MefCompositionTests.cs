/*
 * Checks from metadata alone that the extension's MEF graph can compose. The test maps assembly
 * names to files, loads the listed assemblies into a MetadataLoadContext, and gathers every
 * contract exported by any of their types. It then gathers the imports of each discoverable
 * concrete part and keeps only those whose contract type is declared in one of these assemblies.
 * Every attribute is matched by its full name through the helpers below, so the test never needs
 * the MEF runtime types.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace Tests.Start
{
    /// <summary>
    /// The package composes DebuggerShared's MEF graph (IComponentModel.GetService of VisualizerShared):
    /// every import of the extension's own contracts must find an export among the built assemblies.
    /// Read from metadata, since MEF's own catalog would load WPF types.
    /// </summary>
    public class MefCompositionTests
    {
        /// <summary>
        /// Names not found beside the tests are skipped quietly by the lookup below; the count
        /// assertion catches the case where none of them are there.
        /// </summary>
        private static readonly string[] MefAssemblies =
        {
            "DebuggerShared", "SolvaVex.Infrastructure.Common", "SolvaVex.VisualStudio2012",
            "SolvaVex.VisualStudio15", "SolvaVex.VisualStudio14.Roslyn", "Visualizer2010"
        };

        /// <summary>
        /// Attributes are matched by name because types from a MetadataLoadContext cannot be
        /// compared with runtime types.
        /// </summary>
        private const string Composition = "System.ComponentModel.Composition.";

        [Fact]
        public void EveryImportOfAnOwnContractFindsAnExport()
        {
            // Built copies are entered first, and reference assemblies only fill names still
            // missing, so an assembly in the output folder always wins over the framework's copy.
            var outDir = AppDomain.CurrentDomain.BaseDirectory;
            var refDir = Path.Combine(Environment.GetEnvironmentVariable("NUGET_PACKAGES")
                                      ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".nuget", "packages"),
                                      "microsoft.netframework.referenceassemblies.net48", "1.0.3", "build", ".NETFramework", "v4.8");
            // Keyed case-insensitively, so a name in MefAssemblies finds its file whatever the
            // casing on disk.
            var paths = Directory.GetFiles(outDir, "*.dll").ToDictionary(Path.GetFileNameWithoutExtension, StringComparer.OrdinalIgnoreCase);
            foreach (var dll in Directory.GetFiles(refDir, "*.dll").Concat(Directory.GetFiles(Path.Combine(refDir, "Facades"), "*.dll")))
                if (!paths.ContainsKey(Path.GetFileNameWithoutExtension(dll))) paths[Path.GetFileNameWithoutExtension(dll)] = dll;

            // The resolver gets every path gathered above; "mscorlib" is the core assembly name
            // for .NET Framework metadata.
            using (var context = new MetadataLoadContext(new PathAssemblyResolver(paths.Values), "mscorlib"))
            {
                var assemblies = MefAssemblies.Where(paths.ContainsKey).Select(n => context.LoadFromAssemblyPath(paths[n])).ToList();
                // Imports of contracts declared outside these assemblies, such as Visual Studio or
                // framework services, are not checked.
                var ownNames = new HashSet<string>(assemblies.Select(a => a.GetName().Name));
                var types = assemblies.SelectMany(LoadableTypes).ToList();

                // Exports come from every loadable type, abstract ones included, because an
                // InheritedExport on a base type reaches its subclasses through ExportedContracts.
                var exports = new HashSet<string>(types.SelectMany(ExportedContracts));
                var ownImports = (from part in types.Where(t => t.IsClass && !t.IsAbstract && ExportedContracts(t).Any() && !Attributes(t, "PartNotDiscoverableAttribute").Any())
                                  from import in ImportedContracts(part)
                                  where ownNames.Contains(import.Assembly.GetName().Name)
                                  select new { Part = part.FullName, Contract = Name(import) }).ToList();
                // Distinct folds repeats, for example the same contract imported by both an
                // importing constructor and a property.
                var missing = ownImports.Where(i => !exports.Contains(i.Contract)).Select(i => i.Part + " imports " + i.Contract).Distinct();

                // Guards against a vacuous pass when no part yields an import to check.
                Assert.True(ownImports.Count > 0, "no imports found: the MEF assemblies are not beside the tests");
                Assert.Empty(missing);
            }
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            // A type whose dependencies cannot be resolved makes GetTypes throw; the types that
            // did load are still checked.
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }

        /// <summary>
        /// Generic types collapse to their definition, so an import of IFoo&lt;Bar&gt; and an
        /// export of typeof(IFoo&lt;&gt;) both become "Ns.IFoo`1" and match.
        /// </summary>
        private static string Name(Type type) => type.IsGenericType ? type.GetGenericTypeDefinition().FullName : type.FullName;

        private static IEnumerable<CustomAttributeData> Attributes(MemberInfo member, string name)
        {
            // An attribute whose defining assembly cannot be found counts as absent instead of
            // failing the whole run.
            try { return member.GetCustomAttributesData().Where(a => a.Constructor.DeclaringType.FullName == Composition + name).ToList(); }
            catch (FileNotFoundException) { return Enumerable.Empty<CustomAttributeData>(); }
        }

        private static bool IsExportAttribute(CustomAttributeData attribute)
        {
            // Walks the base chain so that a custom attribute deriving from ExportAttribute also
            // counts as an export.
            for (var t = attribute.Constructor.DeclaringType; t != null; t = t.BaseType)
                if (t.FullName == Composition + "ExportAttribute") return true;
            return false;
        }

        /// <summary>
        /// [Export] / [Export(typeof(X))] on the class (or an attribute deriving from ExportAttribute),
        /// and [InheritedExport] on any base class or interface.
        /// </summary>
        private static IEnumerable<string> ExportedContracts(Type type)
        {
            IList<CustomAttributeData> own;
            try { own = type.GetCustomAttributesData(); }
            catch (FileNotFoundException) { yield break; }
            foreach (var attribute in own.Where(IsExportAttribute))
            {
                // The first Type constructor argument is the contract: [Export(typeof(IFoo))] on
                // Bar yields "IFoo", while [Export] or [Export("name")] yields "Bar".
                var typeArgument = attribute.ConstructorArguments.Select(a => a.Value).OfType<Type>().FirstOrDefault();
                yield return Name(typeArgument ?? type);
            }
            // The type itself is the first entry, so an InheritedExport declared directly on it
            // counts as well.
            var bases = new List<Type>();
            try
            {
                for (var b = type; b != null; b = b.BaseType) bases.Add(b);
                bases.AddRange(type.GetInterfaces());
            }
            catch (FileNotFoundException) { }
            foreach (var b in bases)
                foreach (var attribute in Attributes(b, "InheritedExportAttribute"))
                    yield return Name(attribute.ConstructorArguments.Select(a => a.Value).OfType<Type>().FirstOrDefault() ?? b);
        }

        /// <summary>
        /// The importing constructor's parameters and the [Import] members; ImportMany and
        /// AllowDefault imports may go unfilled. Lazy&lt;T&gt; imports T.
        /// </summary>
        private static IEnumerable<Type> ImportedContracts(Type part)
        {
            var imports = new List<Type>();
            foreach (var ctor in part.GetConstructors(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                // Only a constructor marked ImportingConstructor supplies imports; parameters of
                // other constructors are ignored.
                if (!Attributes(ctor, "ImportingConstructorAttribute").Any()) continue;
                foreach (var parameter in ctor.GetParameters())
                {
                    var data = parameter.GetCustomAttributesData();
                    if (data.Any(a => a.Constructor.DeclaringType.FullName == Composition + "ImportManyAttribute")) continue;
                    var import = data.FirstOrDefault(a => a.Constructor.DeclaringType.FullName == Composition + "ImportAttribute");
                    // A parameter with no Import attribute at all is still required and is added
                    // below.
                    if (import != null && (AllowsDefault(import) || HasContractName(import))) continue;
                    imports.Add(parameter.ParameterType);
                }
            }
            const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
            foreach (var member in part.GetProperties(all).Cast<MemberInfo>().Concat(part.GetFields(all)))
            {
                var import = Attributes(member, "ImportAttribute").FirstOrDefault();
                // A string-named contract is skipped because exports are keyed only by type name
                // here.
                if (import == null || AllowsDefault(import) || HasContractName(import)) continue;
                var typeArgument = import.ConstructorArguments.Select(a => a.Value).OfType<Type>().FirstOrDefault();
                // A Type given in the attribute overrides the member's declared type.
                imports.Add(typeArgument ?? (member as PropertyInfo)?.PropertyType ?? ((FieldInfo)member).FieldType);
            }
            // Both Lazy<T> and Lazy<T, TMetadata> are unwrapped to T, so the ownership filter and
            // the export lookup see the real contract.
            return imports.Select(t => t.IsGenericType && t.GetGenericTypeDefinition().FullName.StartsWith("System.Lazy`") ? t.GetGenericArguments()[0] : t);
        }

        private static bool AllowsDefault(CustomAttributeData import) =>
            import.NamedArguments.Any(a => a.MemberName == "AllowDefault" && Equals(a.TypedValue.Value, true));

        /// <summary>
        /// True for [Import("name")] and for [Import("name", typeof(X))] alike.
        /// </summary>
        private static bool HasContractName(CustomAttributeData import) =>
            import.ConstructorArguments.Any(a => a.Value is string);
    }
}
