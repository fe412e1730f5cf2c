using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;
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
            var resources = XDocument.Load(Path.Combine(XamlViewCheck.RepoRoot(), "DebuggerShared/Visualizer/WatchTree/UI/SharedResources.xaml"));
            var brushes = resources.Root.Elements().Where(e => e.Name.LocalName == "DrawingBrush").Select(e => (string)e.Attribute(x + "Key")).ToList();

            var names = IconNames();

            Assert.Contains("Copy", names);
            Assert.Empty(names.Except(brushes));
        }

        private static List<string> IconNames()
        {
            using (var module = ModuleDefinition.ReadModule(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DebuggerShared.dll")))
            {
                return module.GetTypes().Where(t => IsSubclass(t, "DebuggerShared.Commands.Menus.MenuItemBuilder"))
                    .SelectMany(t => t.Methods).Where(m => !m.IsStatic && m.HasBody && (m.Name == "GetIcon" || m.Name == "get_Icon"))
                    .SelectMany(m => m.Body.Instructions).Where(i => i.OpCode == OpCodes.Ldstr).Select(i => (string)i.Operand)
                    .Distinct().ToList();
            }
        }

        /// <summary>Derives from the named type through the module's own types.</summary>
        private static bool IsSubclass(TypeDefinition type, string baseType)
        {
            for (var b = type.BaseType; b != null; b = (b.GetElementType() as TypeDefinition)?.BaseType)
                if (b.FullName == baseType) return true;
            return false;
        }
    }
}
