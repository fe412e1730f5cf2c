/*
 * Takes one VSIX path, unpacks it into a new random folder under the temp directory, rewrites the
 * Community installation-target version range in its manifest, and zips the folder into a new file
 * beside the original. Any exception along the way ends the run with only its message printed.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.VisualStudio.Zip;

namespace CreateVsix2017 {
    class Program {
        static void Main(string[] args) {
            if (args.Length != 1) {
                Console.WriteLine("Need a path to the VSIX");
                return;
            }

            try {
                // unpack
                string path = args[0];
                FileInfo fi = new FileInfo(path);
                string folder = fi.Directory.FullName;
                string name = fi.Name;
                string tempPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                Directory.CreateDirectory(tempPath);
                UnzipTo(path, tempPath);
                // modify manifest
                FixInstallationTarget(tempPath);
                // repack
                string destFileName = name.Replace(".vsix", "_FOR_VS2017.vsix");
                // The output keeps the input's folder; for example, "pkg.vsix" becomes
                // "pkg_FOR_VS2017.vsix".
                var destFilePath = Path.Combine(folder, destFileName);
                ZipTo(tempPath, destFilePath);

            } catch (Exception ex) {
                Console.WriteLine(ex.Message);
            }
        }

        private static void UnzipTo(string vsixPath, string path) {
            ZipFileDecompressor decompressor = new ZipFileDecompressor(vsixPath);
            decompressor.UncompressToFolder(path);
            decompressor.Close();
        }

        private static void FixInstallationTarget(string folderPath) {
            string manifestPath = Path.Combine(folderPath, "extension.vsixmanifest");
            if (!File.Exists(manifestPath)) {
                throw new ApplicationException(string.Format("Create vsix failed, cant find file {0}", manifestPath));
            }

            string txt = File.ReadAllText(manifestPath);
            const string old1 = @"<InstallationTarget Id=""Microsoft.VisualStudio.Community"" Version=""[14.0, 15.0)"" />";
            const string old2 = @"<InstallationTarget Id=""Microsoft.VisualStudio.Community"" Version=""[14.0, 16.0)"" />";
            const string newTarget = @"<InstallationTarget Id=""Microsoft.VisualStudio.Community"" Version=""[15.0, 16.0)"" />";
            // Only exact text matches change, so the ranges [14.0, 15.0) and [14.0, 16.0) both
            // become [15.0, 16.0). A tag with other spacing or attribute order passes through
            // unchanged, without an error.
            string replacedTXT = txt.Replace(old1, newTarget).Replace(old2, newTarget);
            File.Delete(manifestPath);
            using (File.Create(manifestPath)) {
            }
            File.WriteAllText(manifestPath, replacedTXT);
        }

        private static void ZipTo(string sourcePath, string destFilePath) {
            // Each path is made relative by cutting the source prefix and leading separator, so
            // "tmp\x\extension.vsixmanifest" becomes "extension.vsixmanifest". This keeps the
            // entries at the archive root.
            string[] files = Directory.GetFiles(sourcePath, "*", SearchOption.AllDirectories).Select(x => x.Substring(sourcePath.Length).TrimStart(Path.DirectorySeparatorChar)).ToArray();
            // No method is called on the compressor after construction.
            new ZipFileCompressor(destFilePath, sourcePath, files, true);
        }
    }
}
