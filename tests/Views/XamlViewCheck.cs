/*
 * Checks a XAML view against the compiled assemblies without loading WPF. Problems and BoundTypes
 * each take a shared lock, open one MetadataLoadContext on first use, and run a new Check over the
 * file. Check parses the XAML with line info and finds the x:Class in the assembly of the project
 * named by the path's first folder. It then walks every element: bindings are resolved segment by
 * segment against a DataContext type found by climbing ancestors, and handler names are matched
 * against code-behind methods. Failures become "file(line): message" strings, while BoundTypes
 * returns the final types of fully resolved attribute bindings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Tests.Views
{
    /// <summary>
    /// Reads a view's XAML as the markup compiler does and checks its links against the built assemblies
    /// (through MetadataLoadContext, since WPF types can't load under mono): every binding path names a
    /// member of the DataContext type the view declares (d:DataContext / DataTemplate DataType), and every
    /// event handler named in XAML is a method of the x:Class.
    /// </summary>
    public static class XamlViewCheck
    {
        /// <summary>
        /// The XAML language namespace; X + "Class" reads the x:Class attribute of the root.
        /// </summary>
        private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        /// <summary>
        /// The designer namespace, read only for d:DataContext; Run skips every namespaced
        /// attribute, including this one.
        /// </summary>
        private static readonly XNamespace D = "http://schemas.microsoft.com/expression/blend/2008";
        /// <summary>
        /// The WPF assemblies whose XmlnsDefinition attributes are scanned along with those of the
        /// output folder's DLLs, so default-namespace names such as Grid resolve to CLR types.
        /// </summary>
        private static readonly string[] WpfAssemblies = { "PresentationFramework", "PresentationCore", "WindowsBase", "System.Xaml" };
        /// <summary>
        /// Events, properties and fields are looked up with these flags, so only public members
        /// count toward binding paths and event names.
        /// </summary>
        private const BindingFlags Members = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;
        /// <summary>
        /// Handler lookup adds non-public methods, so a private handler in the code-behind still
        /// matches.
        /// </summary>
        private const BindingFlags AllMethods = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        /// <summary>
        /// Serializes all callers, because context, paths and definitions are static and filled
        /// lazily.
        /// </summary>
        private static readonly object Gate = new object();
        /// <summary>
        /// Created by Open on the first call and reused by every later check.
        /// </summary>
        private static MetadataLoadContext context;
        /// <summary>
        /// Maps an assembly's simple name to its file path, case-insensitively; Load consults it
        /// before asking the context.
        /// </summary>
        private static Dictionary<string, string> paths;
        /// <summary>
        /// Filled once by XmlnsDefinitions and shared by all checks as (xmlns URI, assembly, CLR
        /// namespace).
        /// </summary>
        private static List<Tuple<string, Assembly, string>> definitions;

        /// <summary>
        /// Returns an empty list when the view passes; otherwise it holds one formatted entry per
        /// problem.
        /// </summary>
        public static IList<string> Problems(string xamlPathFromRepoRoot)
        {
            lock (Gate)
            {
                // Open has to run before Check, because Run loads assemblies through the static
                // context.
                if (context == null) Open();
                return new Check(xamlPathFromRepoRoot).Run();
            }
        }

        /// <summary>
        /// Each element's bound attributes (Binding markup extensions whose whole path the check resolves) with
        /// the type each binding gives.
        /// </summary>
        public static IList<Dictionary<string, Type>> BoundTypes(string xamlPathFromRepoRoot)
        {
            lock (Gate)
            {
                if (context == null) Open();
                var check = new Check(xamlPathFromRepoRoot);
                // The problem list is discarded here; each returned dictionary maps a bound
                // attribute name on one element to the type its path ends in.
                check.Run();
                return check.Bound.Values.ToList();
            }
        }

        /// <summary>
        /// Climbs from the test's base directory until a folder holds the solution file, and throws
        /// if no ancestor does.
        /// </summary>
        public static string RepoRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "SolvaVex.sln"))) dir = dir.Parent;
            return dir?.FullName ?? throw new DirectoryNotFoundException("SolvaVex.sln not found above " + AppDomain.CurrentDomain.BaseDirectory);
        }

        /// <summary>
        /// The .NET Framework 4.8 reference assemblies (WPF's among them) from the NuGet cache.
        /// </summary>
        public static string ReferenceAssembliesDirectory()
        {
            // NUGET_PACKAGES is used when it names an existing folder; otherwise the per-user
            // cache under the profile is used.
            var packages = Environment.GetEnvironmentVariable("NUGET_PACKAGES");
            if (string.IsNullOrEmpty(packages) || !Directory.Exists(packages))
                packages = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".nuget", "packages");
            // Among the installed package versions that have a v4.8 folder, takes the ordinally
            // greatest path; First throws when there is none.
            return Directory.GetDirectories(Path.Combine(packages, "microsoft.netframework.referenceassemblies.net48"))
                .Select(v => Path.Combine(v, "build", ".NETFramework", "v4.8")).Where(Directory.Exists)
                .OrderByDescending(v => v, StringComparer.Ordinal).First();
        }

        /// <summary>
        /// DLLs next to the tests are registered first. A reference assembly or facade is added
        /// only under a name not already taken, so built copies take the place of reference ones.
        /// </summary>
        private static void Open()
        {
            var refDir = ReferenceAssembliesDirectory();
            paths = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll").ToDictionary(Path.GetFileNameWithoutExtension, StringComparer.OrdinalIgnoreCase);
            foreach (var dll in Directory.GetFiles(refDir, "*.dll").Concat(Directory.GetFiles(Path.Combine(refDir, "Facades"), "*.dll")))
                if (!paths.ContainsKey(Path.GetFileNameWithoutExtension(dll))) paths[Path.GetFileNameWithoutExtension(dll)] = dll;
            // mscorlib is named as the core assembly, as in .NET Framework reference assemblies.
            context = new MetadataLoadContext(new PathAssemblyResolver(paths.Values), "mscorlib");
        }

        /// <summary>
        /// Returns null for names absent from paths and for missing or invalid images, so callers
        /// treat an unloadable assembly like a type that isn't found.
        /// </summary>
        private static Assembly Load(string name)
        {
            try { return paths.ContainsKey(name) ? context.LoadFromAssemblyName(name) : null; }
            catch (Exception e) when (e is FileNotFoundException || e is BadImageFormatException) { return null; }
        }

        /// <summary>
        /// One pass over one XAML file. It holds the per-file state (problems, code-behind type,
        /// bound types), while the static context is shared.
        /// </summary>
        private sealed class Check
        {
            private readonly string file;
            private readonly string projectAssembly;
            private readonly List<string> problems = new List<string>();
            /// <summary>
            /// Null when the root has no x:Class or the class didn't resolve; CheckHandler then
            /// reports every handler.
            /// </summary>
            private Type codeBehind;
            /// <summary>
            /// Keyed by element, then by attribute name. Only attribute bindings whose every
            /// segment resolved to a non-null type are added.
            /// </summary>
            public readonly Dictionary<XElement, Dictionary<string, Type>> Bound = new Dictionary<XElement, Dictionary<string, Type>>();

            public Check(string xamlPathFromRepoRoot)
            {
                file = xamlPathFromRepoRoot;
                // Resolved in the constructor, so a path whose first folder holds no project
                // throws FileNotFoundException here.
                projectAssembly = ProjectAssembly(xamlPathFromRepoRoot);
            }

            public IList<string> Run()
            {
                // Line info is kept so that Report can cite each element's line.
                var document = XDocument.Load(Path.Combine(RepoRoot(), file), LoadOptions.SetLineInfo);
                var className = (string)document.Root.Attribute(X + "Class");
                if (className != null)
                {
                    // A failed Load and a missing type both lead to the same report.
                    codeBehind = Load(projectAssembly)?.GetType(className);
                    if (codeBehind == null) Report(document.Root, "x:Class " + className + " not found in " + projectAssembly);
                }
                // DescendantsAndSelf includes the root, so attributes on the root element are
                // checked too.
                foreach (var element in document.Root.DescendantsAndSelf())
                {
                    // Property elements (Owner.Property) are not objects; their children come up
                    // later in this loop and take their context from the owning element through
                    // Parent.
                    if (IsPropertyElement(element)) continue;
                    // Only a Binding element in the root's default namespace counts. Its
                    // attributes serve directly as the arguments, and because no attribute name is
                    // passed, its type is never recorded in Bound.
                    if (element.Name.LocalName == "Binding" && element.Name.Namespace == document.Root.GetDefaultNamespace())
                        CheckBinding(element, BindingContext(element), element.Attributes().ToDictionary(a => a.Name.LocalName, a => a.Value));
                    // Resolved once per element, so that IsEvent can test each plain attribute
                    // against the element's own events.
                    var type = ElementType(element, element.Name.Namespace, element.Name.LocalName);
                    foreach (var attribute in element.Attributes())
                    {
                        if (attribute.IsNamespaceDeclaration || attribute.Name.Namespace != XNamespace.None) continue;
                        var value = attribute.Value.Trim();
                        if (IsExtension(value, "Binding"))
                        {
                            // DataContext="{Binding ...}" is read in the parent's context, because
                            // the element's own context is what it sets; other attributes use the
                            // element's context.
                            var owner = attribute.Name.LocalName == "DataContext" ? Parent(element) : element;
                            CheckBinding(element, owner == null ? null : Context(owner), Arguments(value), attribute.Name.LocalName);
                        }
                        else if (!value.StartsWith("{", StringComparison.Ordinal) && IsEvent(element, type, attribute.Name.LocalName))
                            CheckHandler(element, attribute.Name.LocalName, value);
                    }
                    // EventSetter names its event and handler in separate attributes, so it is
                    // checked outside the attribute loop.
                    if (element.Name.LocalName == "EventSetter" && element.Attribute("Handler") != null)
                        CheckHandler(element, (string)element.Attribute("Event"), (string)element.Attribute("Handler"));
                }
                return problems;
            }

            private void Report(XElement element, string problem) =>
                problems.Add(file + "(" + ((System.Xml.IXmlLineInfo)element).LineNumber + "): " + problem);

            /// <summary>
            /// Any dotted local name, e.g. Grid.RowDefinitions or Button.DataContext, marks a
            /// property element.
            /// </summary>
            private static bool IsPropertyElement(XElement element) => element.Name.LocalName.Contains('.');

            /// <summary>
            /// Returns the nearest ancestor that is an object element, or null above the root.
            /// </summary>
            private static XElement Parent(XElement element)
            {
                var parent = element.Parent;
                while (parent != null && IsPropertyElement(parent)) parent = parent.Parent;
                return parent;
            }

            /// <summary>A Binding element sets a property of its owner: DataContext is read in the owner's parent.</summary>
            private Type BindingContext(XElement binding)
            {
                var property = binding.Parent;
                var owner = Parent(binding);
                // A Binding inside Owner.DataContext sets the owner's DataContext, so the context
                // comes from one level higher: for Grid > Grid.DataContext > Binding, it comes
                // from Grid's parent.
                if (property != null && IsPropertyElement(property) && property.Name.LocalName.EndsWith(".DataContext", StringComparison.Ordinal))
                    owner = owner == null ? null : Parent(owner);
                return owner == null ? null : Context(owner);
            }

            /// <summary>
            /// The DataContext type of an element: its own d:DataContext, a DataTemplate's DataType,
            /// DataContext="{Binding Path}" read in the parent's context, else the parent's.
            /// Null: unknown (a DataTemplate without DataType, or no declaration above).
            /// </summary>
            private Type Context(XElement element)
            {
                var design = (string)element.Attribute(D + "DataContext");
                // d:DataContext takes precedence over a DataTemplate's DataType and over an
                // explicit DataContext binding.
                if (design != null) return DesignType(element, design);
                // Matches any name ending in DataTemplate; without DataType the context is unknown
                // rather than inherited.
                if (element.Name.LocalName.EndsWith("DataTemplate", StringComparison.Ordinal))
                {
                    var dataType = (string)element.Attribute("DataType");
                    return dataType == null ? null : TypeOf(element, dataType);
                }
                var dataContext = ((string)element.Attribute("DataContext"))?.Trim();
                if (dataContext != null && IsExtension(dataContext, "Binding"))
                {
                    var arguments = Arguments(dataContext);
                    // ElementName, RelativeSource, Source and XPath bindings lead outside the data
                    // context, so the type becomes unknown.
                    if (IsUnchecked(arguments)) return null;
                    var parent = Parent(element);
                    // Resolve returns null for a path it can't follow and reports nothing; the
                    // attribute's own binding is checked separately in Run.
                    return parent == null ? null : Resolve(Context(parent), PathOf(arguments));
                }
                // With no declaration here, the context of the nearest object ancestor is
                // inherited, recursing upward; the root with no declaration gives null.
                var up = Parent(element);
                return up == null ? null : Context(up);
            }

            private Type DesignType(XElement element, string value)
            {
                // "{d:DesignInstance Type=vm:Main}" puts "vm:Main" under "Type"; the positional
                // form puts it under "", and other named arguments are ignored.
                var arguments = Arguments(value.Trim());
                string typeName;
                if (!arguments.TryGetValue("Type", out typeName) && !arguments.TryGetValue("", out typeName))
                {
                    Report(element, "d:DataContext " + value + " names no type");
                    return null;
                }
                return TypeOf(element, typeName);
            }

            /// <summary>"vm:Name", "{x:Type vm:Name}" or "{x:Type TypeName=vm:Name}".</summary>
            private Type TypeOf(XElement element, string value)
            {
                value = value.Trim();
                if (value.StartsWith("{", StringComparison.Ordinal))
                {
                    // TypeName= comes first, then the positional argument, then the first argument
                    // of any name; for "{x:Type TypeName=vm:Main}" the value becomes "vm:Main".
                    var arguments = Arguments(value);
                    if (!arguments.TryGetValue("TypeName", out value) && !arguments.TryGetValue("", out value))
                        value = arguments.Values.FirstOrDefault() ?? "";
                    value = value.Trim();
                }
                // A prefix is mapped through the element's in-scope xmlns declarations, and no
                // colon means the default namespace; an undeclared prefix gives a null namespace
                // and a report.
                var colon = value.IndexOf(':');
                var ns = colon < 0 ? element.GetDefaultNamespace() : element.GetNamespaceOfPrefix(value.Substring(0, colon));
                var type = ns == null ? null : ElementType(element, ns, value.Substring(colon + 1));
                if (type == null) Report(element, "type " + value + " not found");
                return type;
            }

            /// <summary>The CLR type of a XAML type name: clr-namespace mappings and XmlnsDefinition URIs.</summary>
            private Type ElementType(XElement element, XNamespace ns, string name)
            {
                const string clr = "clr-namespace:";
                var uri = ns.NamespaceName;
                // For "clr-namespace:App.ViewModels;assembly=App.Core", App.Core is loaded and
                // App.ViewModels.Name is looked up in it. A missing or empty assembly= part uses
                // the project's own assembly.
                if (uri.StartsWith(clr, StringComparison.Ordinal))
                {
                    var parts = uri.Substring(clr.Length).Split(';');
                    var assemblyPart = parts.Skip(1).Select(p => p.Trim()).FirstOrDefault(p => p.StartsWith("assembly=", StringComparison.Ordinal));
                    var assembly = Load(assemblyPart == null || assemblyPart.Length == "assembly=".Length ? projectAssembly : assemblyPart.Substring("assembly=".Length));
                    return assembly?.GetType(parts[0].Trim() + "." + name);
                }
                // One URI can map to several CLR namespaces, so the first mapping whose lookup
                // finds the name is used.
                return XmlnsDefinitions().Where(d => d.Item1 == uri).Select(d => d.Item2.GetType(d.Item3 + "." + name)).FirstOrDefault(t => t != null);
            }

            /// <summary>(xmlns URI, assembly, CLR namespace) of WPF's and the built assemblies' XmlnsDefinition attributes.</summary>
            private static List<Tuple<string, Assembly, string>> XmlnsDefinitions()
            {
                // Callers hold Gate, so this lazy fill happens only once.
                if (definitions != null) return definitions;
                definitions = new List<Tuple<string, Assembly, string>>();
                // Distinct drops a name that is both a WPF assembly and a DLL in the output
                // folder; names that can't load drop out because Load returns null.
                var names = WpfAssemblies.Concat(Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll").Select(Path.GetFileNameWithoutExtension));
                foreach (var assembly in names.Distinct(StringComparer.OrdinalIgnoreCase).Select(Load).Where(a => a != null))
                {
                    try
                    {
                        // Matched by the attribute type's name, because under MetadataLoadContext
                        // these are metadata-only types; argument 0 is the xmlns URI and argument
                        // 1 is the CLR namespace.
                        definitions.AddRange(assembly.GetCustomAttributesData().Where(a => a.Constructor.DeclaringType.Name == "XmlnsDefinitionAttribute")
                            .Select(a => Tuple.Create((string)a.ConstructorArguments[0].Value, assembly, (string)a.ConstructorArguments[1].Value)));
                    }
                    catch (Exception e) when (e is FileNotFoundException || e is BadImageFormatException) { }
                }
                return definitions;
            }

            /// <summary>
            /// A plain name must be a CLR event of the element's type. A dotted name such as
            /// Mouse.MouseDown is an attached event, found as a CLR event or a public
            /// Owner.NameEvent field, with the owner resolved in the default namespace.
            /// </summary>
            private bool IsEvent(XElement element, Type type, string attribute)
            {
                // If a dependency can't be resolved, the attribute counts as a non-event and is
                // neither checked nor reported.
                try
                {
                    var dot = attribute.IndexOf('.');
                    if (dot < 0) return type?.GetEvent(attribute, Members) != null;
                    var owner = ElementType(element, element.GetDefaultNamespace(), attribute.Substring(0, dot));
                    var member = attribute.Substring(dot + 1);
                    return owner != null && (owner.GetEvent(member, Members) != null || owner.GetField(member + "Event", Members) != null);
                }
                catch (FileNotFoundException) { return false; }
            }

            /// <summary>
            /// Walks the class and its bases with DeclaredOnly, so inherited private handlers also
            /// match; only the name is compared, not the signature.
            /// </summary>
            private void CheckHandler(XElement element, string eventName, string handler)
            {
                if (codeBehind == null)
                {
                    Report(element, eventName + "=\"" + handler + "\" but no x:Class to hold it");
                    return;
                }
                for (var t = codeBehind; t != null; t = t.BaseType)
                    if (t.GetMethods(AllMethods | BindingFlags.DeclaredOnly).Any(m => m.Name == handler)) return;
                Report(element, eventName + "=\"" + handler + "\": no method " + handler + " in " + codeBehind.FullName);
            }

            private static bool IsUnchecked(IDictionary<string, string> arguments) =>
                arguments.ContainsKey("ElementName") || arguments.ContainsKey("RelativeSource") || arguments.ContainsKey("Source") || arguments.ContainsKey("XPath");

            /// <summary>
            /// Path= takes precedence over the positional argument; with neither, the result is "",
            /// which means binding to the context itself.
            /// </summary>
            private static string PathOf(IDictionary<string, string> arguments)
            {
                string path;
                return arguments.TryGetValue("Path", out path) || arguments.TryGetValue("", out path) ? path.Trim() : "";
            }

            private void CheckBinding(XElement element, Type dataContext, IDictionary<string, string> arguments, string attribute = null)
            {
                if (IsUnchecked(arguments)) return;
                var path = PathOf(arguments);
                // An empty or "." path binds the whole context, so there is no member to find.
                if (path == "" || path == ".") return;
                // Reported only once a real path exists, so "{Binding}" with no declared context
                // passes.
                if (dataContext == null)
                {
                    Report(element, "binding " + path + " has no known DataContext type (d:DataContext / DataTemplate DataType)");
                    return;
                }
                var type = dataContext;
                foreach (var segment in path.Split('.'))
                {
                    // The walk stops silently once the type is unknown or object, or at an
                    // attached-property "(...)" or leading "[...]" segment, since those can't be
                    // followed by name.
                    if (type == null || type.FullName == "System.Object" || segment.StartsWith("(", StringComparison.Ordinal) || segment.StartsWith("[", StringComparison.Ordinal)) return;
                    var name = segment.Split('[')[0].Trim();
                    Type next;
                    if (!TryMember(type, name, out next))
                    {
                        Report(element, "binding " + path + ": " + type.FullName + " has no public member " + name);
                        return;
                    }
                    // For the segment "Items[0]", member Items is checked and the type then
                    // becomes unknown, so later segments go unchecked.
                    type = segment.Contains('[') ? null : next;
                }
                // Only fully typed attribute bindings are recorded: Text="{Binding Name.Length}"
                // on a context whose Name is a string records Text as Int32.
                if (attribute != null && type != null)
                {
                    if (!Bound.ContainsKey(element)) Bound[element] = new Dictionary<string, Type>();
                    Bound[element][attribute] = type;
                }
            }

            /// <summary>
            /// A silent version of the walk, used for DataContext bindings: empty segments are
            /// skipped, and any indexer, attached property or unknown member makes the result null.
            /// </summary>
            private static Type Resolve(Type type, string path)
            {
                foreach (var segment in path.Split('.'))
                {
                    if (segment == "" || segment == ".") continue;
                    Type next;
                    if (type == null || segment.Contains('[') || segment.StartsWith("(", StringComparison.Ordinal) || !TryMember(type, segment.Trim(), out next)) return null;
                    type = next;
                }
                return type;
            }

            /// <summary>
            /// Properties are tried before fields. For an interface, its inherited interfaces are
            /// searched too, because reflection on an interface doesn't list its base interfaces'
            /// members.
            /// </summary>
            private static bool TryMember(Type type, string name, out Type memberType)
            {
                memberType = null;
                // A FileNotFoundException while reading members counts as found with a null type,
                // so an unresolvable dependency ends the walk instead of being reported.
                try
                {
                    foreach (var t in new[] { type }.Concat(type.IsInterface ? type.GetInterfaces() : Type.EmptyTypes))
                    {
                        var property = t.GetProperties(Members).FirstOrDefault(p => p.Name == name);
                        if (property != null) { memberType = Safe(() => property.PropertyType); return true; }
                        var field = t.GetFields(Members).FirstOrDefault(f => f.Name == name);
                        if (field != null) { memberType = Safe(() => field.FieldType); return true; }
                    }
                }
                catch (FileNotFoundException) { return true; }
                return false;
            }

            /// <summary>
            /// Turns a member type whose assembly can't be resolved into null, which CheckBinding
            /// and Resolve treat as unknown.
            /// </summary>
            private static Type Safe(Func<Type> get)
            {
                try { return get(); }
                catch (FileNotFoundException) { return null; }
            }

            private static bool IsExtension(string value, string name)
            {
                // "{}" escapes a literal that starts with a brace. The name runs to the first
                // space, comma or closing brace, so "{Binding}" and "{Binding Path=X}" both match
                // "Binding".
                if (!value.StartsWith("{", StringComparison.Ordinal) || value.StartsWith("{}", StringComparison.Ordinal)) return false;
                var head = value.Substring(1).TrimStart();
                var end = head.IndexOfAny(new[] { ' ', '}', ',' });
                return (end < 0 ? head : head.Substring(0, end)) == name;
            }

            /// <summary>A markup extension's arguments: named ones by name, the first positional one under "".</summary>
            private static Dictionary<string, string> Arguments(string extension)
            {
                // Splits only at top-level commas, tracking brace depth so that a nested extension
                // such as Converter={StaticResource C} stays whole.
                var arguments = new Dictionary<string, string>();
                var body = extension.Trim();
                // Takes the text between the first and the last brace; a value without a leading
                // brace is used as it is.
                if (body.StartsWith("{", StringComparison.Ordinal)) body = body.Substring(1, body.LastIndexOf('}') - 1);
                body = body.TrimStart();
                var nameEnd = body.IndexOfAny(new[] { ' ', ',' });
                // A bare "{Binding}" has no argument text and gives an empty dictionary.
                if (nameEnd < 0) return arguments;
                var depth = 0;
                var start = nameEnd + 1;
                // Runs one past the end so the last part is flushed without a trailing comma.
                for (var i = start; i <= body.Length; i++)
                {
                    if (i < body.Length && body[i] == '{') depth++;
                    else if (i < body.Length && body[i] == '}') depth--;
                    if (i < body.Length && (body[i] != ',' || depth != 0)) continue;
                    var part = body.Substring(start, i - start).Trim();
                    start = i + 1;
                    if (part == "") continue;
                    var equals = part.IndexOf('=');
                    var brace = part.IndexOf('{');
                    // A part is named when its = comes before any {. For example, "{Binding Name,
                    // Mode=TwoWay}" gives "" = "Name" and "Mode" = "TwoWay"; later positional
                    // parts are dropped.
                    if (equals > 0 && (brace < 0 || equals < brace)) arguments[part.Substring(0, equals).Trim()] = part.Substring(equals + 1).Trim();
                    else if (!arguments.ContainsKey("")) arguments[""] = part;
                }
                return arguments;
            }

            /// <summary>
            /// The assembly a XAML file is compiled into: the AssemblyName of the project in its top folder.
            /// </summary>
            private static string ProjectAssembly(string xamlPathFromRepoRoot)
            {
                // The project is found from the path's first folder: "App/Views/Main.xaml" matches
                // a .csproj directly inside App.
                var part = xamlPathFromRepoRoot.Replace('\\', '/').Split('/')[0];
                var projects = Directory.GetDirectories(RepoRoot()).SelectMany(d => Directory.GetFiles(d, "*.csproj")).ToList();
                var project = projects.FirstOrDefault(p => Path.GetFileName(Path.GetDirectoryName(p)) == part);
                if (project != null)
                {
                    // The first AssemblyName element anywhere in the project file is used; if it
                    // is blank or absent, the .csproj file name is used instead.
                    var assemblyName = XDocument.Load(project).Descendants().FirstOrDefault(e => e.Name.LocalName == "AssemblyName")?.Value;
                    return string.IsNullOrWhiteSpace(assemblyName) ? Path.GetFileNameWithoutExtension(project) : assemblyName.Trim();
                }
                throw new FileNotFoundException("no project builds " + xamlPathFromRepoRoot);
            }
        }
    }
}
