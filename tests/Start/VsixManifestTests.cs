using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Tests.Views;
using Xunit;

namespace Tests.Start
{
    /// <summary>
    /// The VSIX is Visualizer2010's output with its manifest: every asset the manifest names must be there after the build
    /// (but the packages' .pkgdef files, which the VS SDK's tools make on Windows), the debuggee shims and the heap
    /// readers beside DebuggerShared.dll, where DebuggerShimLoader and DebuggerHostLauncher look for them.
    /// </summary>
    public class VsixManifestTests
    {
        [Fact]
        public void Every_asset_the_manifest_names_is_in_the_packages_output()
        {
            var project = Path.Combine(XamlViewCheck.RepoRoot(), "Visualizer2010");
            var configuration = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name; // tests/bin/<Configuration>/net48
            var output = Path.Combine(project, "bin", configuration, "net48");
            var assets = XDocument.Load(Path.Combine(project, "source.extension.vsixmanifest")).Descendants()
                .Where(e => e.Name.LocalName == "Asset").Select(e => ((string)e.Attribute("Path")).Replace('\\', '/'))
                .Where(path => Path.GetExtension(path) != ".pkgdef").ToList();

            Assert.Subset(assets.ToHashSet(), new[] { "DebuggerShared.dll", "DebuggerShim.dll", "DebuggerShim.CLR4.dll",
                "DebuggerHost/x86/DebuggerHost.exe", "DebuggerHost/x64/DebuggerHost.exe" }.ToHashSet());
            Assert.Empty(assets.Where(path => !File.Exists(Path.Combine(output, path))));
        }
    }
}
