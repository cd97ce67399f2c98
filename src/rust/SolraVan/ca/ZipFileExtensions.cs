using System;
using System.IO;
using System.IO.Compression;

namespace ca
{
    // net48's ZipFile has no ExtractToDirectory(source, destination, overwriteFiles) as MainForm calls it.
    public static class ZipFileExtensions
    {
        /// <summary>
        /// This is a C# extension block, so calls read as ZipFile.ExtractToDirectory(source,
        /// destination, true).
        /// </summary>
        extension(ZipFile)
        {
            public static void ExtractToDirectory(string sourceArchiveFileName, string destinationDirectoryName, bool overwriteFiles)
            {
                using var archive = ZipFile.OpenRead(sourceArchiveFileName);
                // The trailing separator keeps a sibling such as Mods2 from passing the prefix
                // check for Mods.
                var root = Path.GetFullPath(destinationDirectoryName).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                foreach (var entry in archive.Entries)
                {
                    // GetFullPath resolves "..", so the check sees where the entry lands.
                    var path = Path.GetFullPath(Path.Combine(root, entry.FullName));
                    if (!path.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                        throw new IOException("The zip entry " + entry.FullName + " would be extracted outside " + root);
                    // An empty Name marks a folder entry.
                    if (entry.Name.Length == 0)
                    {
                        Directory.CreateDirectory(path);
                        continue;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    entry.ExtractToFile(path, overwriteFiles);
                }
            }
        }
    }
}
