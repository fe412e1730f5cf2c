// Stand-in for Microsoft.VisualStudio.Zip, which ships with Visual Studio only and NuGet does not serve.
// Holds just the members CreateVsix2017 calls, over System.IO.Compression.
using System;
using System.IO;
using System.IO.Compression;

namespace Microsoft.VisualStudio.Zip {
    /// <summary>Reads a zip archive and writes its entries out to a folder.</summary>
    public class ZipFileDecompressor {
        private ZipArchive _archive;

        public ZipFileDecompressor(string zipFilePath) {
            _archive = ZipFile.OpenRead(zipFilePath);
        }

        public void UncompressToFolder(string folderPath) {
            if (_archive == null) throw new ObjectDisposedException(nameof(ZipFileDecompressor));
            string root = Path.GetFullPath(folderPath);
            foreach (ZipArchiveEntry entry in _archive.Entries) {
                string target = Path.GetFullPath(Path.Combine(root, entry.FullName.Replace('/', Path.DirectorySeparatorChar)));
                if (!target.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                    throw new IOException("Zip entry points outside the target folder: " + entry.FullName);
                if (entry.FullName.EndsWith("/")) {
                    Directory.CreateDirectory(target);
                    continue;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                entry.ExtractToFile(target, true);
            }
        }

        public void Close() {
            _archive?.Dispose();
            _archive = null;
        }
    }

    /// <summary>Writes the given files, named relative to a root folder, into a new zip archive.</summary>
    public class ZipFileCompressor {
        public ZipFileCompressor(string destinationFilePath, string rootFolder, string[] relativeFilePaths, bool overwrite) {
            if (File.Exists(destinationFilePath)) {
                if (!overwrite) throw new IOException("File already exists: " + destinationFilePath);
                File.Delete(destinationFilePath);
            }
            using (ZipArchive archive = ZipFile.Open(destinationFilePath, ZipArchiveMode.Create)) {
                foreach (string relative in relativeFilePaths) {
                    string entryName = relative.Replace('\\', '/');
                    archive.CreateEntryFromFile(Path.Combine(rootFolder, relative), entryName, CompressionLevel.Optimal);
                }
            }
        }
    }
}
