using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;
using System.Reflection.PortableExecutable;
using System.Xml.Linq;
using Tests.Views;
using Xunit;

namespace Tests.Commands
{
    /// <summary>
    /// A menu item's icon is the name its builder gives, which MenuItemViewModel.GetIcon looks up as a DrawingBrush among
    /// the application's resources, where ThemingManager merges SharedResources.xaml. The names are read from the
    /// builders' code (the strings of each GetIcon, and of the web-search submenus' Icon), through metadata, since
    /// their view models hold WPF types mono can't load.
    /// </summary>
    public class MenuIconsTests
    {
        [Fact]
        public void Every_icon_a_menu_builder_names_is_a_brush_in_the_shared_resources()
        {
            XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
            var resources = XDocument.Load(Path.Combine(XamlViewCheck.RepoRoot(), "020_DebuggerShared/src/Visualizer/WatchTree/UI/SharedResources.xaml"));
            var brushes = resources.Root.Elements().Where(e => e.Name.LocalName == "DrawingBrush").Select(e => (string)e.Attribute(x + "Key")).ToList();

            var names = IconNames();

            Assert.Contains("Copy", names);
            Assert.Empty(names.Except(brushes));
        }

        private static List<string> IconNames()
        {
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DebuggerShared.dll");
            var refDir = XamlViewCheck.ReferenceAssembliesDirectory();
            var paths = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll").ToDictionary(Path.GetFileNameWithoutExtension, StringComparer.OrdinalIgnoreCase);
            foreach (var dll in Directory.GetFiles(refDir, "*.dll").Concat(Directory.GetFiles(Path.Combine(refDir, "Facades"), "*.dll")))
                if (!paths.ContainsKey(Path.GetFileNameWithoutExtension(dll))) paths[Path.GetFileNameWithoutExtension(dll)] = dll;

            var names = new List<string>();
            using (var context = new MetadataLoadContext(new PathAssemblyResolver(paths.Values), "mscorlib"))
            using (var pe = new PEReader(File.OpenRead(path)))
            {
                var strings = pe.GetMetadataReader();
                var assembly = context.LoadFromAssemblyPath(path);
                var builder = assembly.GetType("DebuggerShared.Commands.Menus.MenuItemBuilder", true);
                foreach (var type in LoadableTypes(assembly).Where(t => IsSubclass(t, builder)))
                foreach (var method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                             .Where(m => m.Name == "GetIcon" || m.Name == "get_Icon"))
                {
                    var il = method.GetMethodBody()?.GetILAsByteArray() ?? new byte[0];
                    for (var i = 0; i + 4 < il.Length; i++)
                        if (il[i] == 0x72 && il[i + 4] == 0x70) // ldstr of a user string
                            names.Add(strings.GetUserString(MetadataTokens.UserStringHandle(BitConverter.ToInt32(il, i + 1) & 0xFFFFFF)));
                }
            }
            return names.Distinct().ToList();
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }

        private static bool IsSubclass(Type type, Type baseType)
        {
            try { return type.IsSubclassOf(baseType); }
            catch (FileNotFoundException) { return false; }
        }
    }
}
