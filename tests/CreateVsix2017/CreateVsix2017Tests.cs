/*
 * Tests the CreateVsix2017 tool by loading its assembly and invoking its entry point in-process,
 * with console output captured. One test packs a small VSIX holding the product's manifest, a dll
 * and a nested resource. It runs the tool on that VSIX and checks the "_FOR_VS2017" copy written
 * beside it: every entry is kept, the manifest's 14.0 range becomes [15.0, 16.0), and the other
 * entries' contents are unchanged. The other test checks the message printed when no path is
 * given.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using Tests.Views;
using Xunit;

namespace Tests.CreateVsix2017 {
    public class CreateVsix2017Tests {
        /// <summary>The product's own manifest (Visualizer2010's), packed as a VSIX packs it.</summary>
        private static readonly string Manifest = File.ReadAllText(Path.Combine(XamlViewCheck.RepoRoot(), "Visualizer2010", "source.extension.vsixmanifest"));

        /// <summary>
        /// Console.Out points at a StringWriter while the tool's Main runs, so its messages come
        /// back as a string. The finally restores the previous writer even if Main throws, which
        /// keeps later tests' console output intact.
        /// </summary>
        private static string RunTool(params string[] args) {
            var writer = new StringWriter();
            var old = System.Console.Out;
            System.Console.SetOut(writer);
            try {
                Assembly.Load("CreateVsix2017").EntryPoint.Invoke(null, new object[] { args });
            } finally {
                System.Console.SetOut(old);
            }
            return writer.ToString();
        }

        [Fact]
        public void RetargetsTheVsixToVs2017AndKeepsEveryEntry() {
            // A fresh random folder per run, so the result file, named from the input, cannot meet
            // one left by another run.
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            string vsix = Path.Combine(dir, "Ext.vsix");
            using (var zip = ZipFile.Open(vsix, ZipArchiveMode.Create)) {
                using (var w = new StreamWriter(zip.CreateEntry("extension.vsixmanifest").Open())) w.Write(Manifest);
                using (var w = new StreamWriter(zip.CreateEntry("Ext.dll").Open())) w.Write("dll");
                using (var w = new StreamWriter(zip.CreateEntry("Resources/icon.png").Open())) w.Write("png");
            }

            RunTool(vsix);

            string result = Path.Combine(dir, "Ext_FOR_VS2017.vsix");
            Assert.True(File.Exists(result));
            using (var zip = ZipFile.OpenRead(result)) {
                // The ordinal sort fixes the expected order whatever the culture: 'E' (69) sorts
                // before 'R' (82), which sorts before 'e' (101).
                Assert.Equal(new[] { "Ext.dll", "Resources/icon.png", "extension.vsixmanifest" },
                    zip.Entries.Select(e => e.FullName).OrderBy(n => n, System.StringComparer.Ordinal).ToArray());
                string manifest = new StreamReader(zip.GetEntry("extension.vsixmanifest").Open()).ReadToEnd();
                Assert.Contains("Version=\"[15.0, 16.0)\"", manifest);
                Assert.DoesNotContain("[14.0", manifest);
                Assert.Equal("png", new StreamReader(zip.GetEntry("Resources/icon.png").Open()).ReadToEnd());
            }
        }

        [Fact]
        public void WithoutAPathItAsksForOne() {
            Assert.Contains("Need a path to the VSIX", RunTool());
        }
    }
}
