using System;
using System.IO;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;

namespace WelmeTor.Common
{
    public static class ZipExtension
    {
        public static void Unzip(this ZipFile zipFile, string outputDirectory)
        {
            // Gives the root exactly one trailing separator, so the prefix check cannot accept a
            // sibling such as "out2" for "out".
            var rootPath = Path.GetFullPath(string.IsNullOrEmpty(outputDirectory) ? "." : outputDirectory)
                .TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

            foreach (ZipEntry zipEntry in zipFile)
            {
                // Directory entries are skipped, and folders are created from the file paths
                // instead.
                if (!zipEntry.IsFile)
                {
                    continue;
                }

                var entryFileName = zipEntry.Name; 

                var buffer = new byte[4096];     // 4K is optimum
                var zipStream = zipFile.GetInputStream(zipEntry);

                // Manipulate the output filename here as desired.
                var fullZipToPath = Path.Combine(outputDirectory ?? string.Empty, entryFileName);
                // Entries that resolve outside the root, such as "../x", are skipped without
                // notice. The comparison ignores case.
                if (!Path.GetFullPath(fullZipToPath).StartsWith(rootPath, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                var directoryName = Path.GetDirectoryName(fullZipToPath);
                if (!string.IsNullOrEmpty(directoryName))
                {
                    Directory.CreateDirectory(directoryName);
                }
                    
                // Unzip file in buffered chunks. This is just as fast as unpacking to a buffer the full size
                // of the file, but does not waste memory.
                // The "using" will close the stream even if an exception occurs.
                using (System.IO.FileStream streamWriter = File.Create(fullZipToPath))
                {
                    // File.Create overwrites a file that already exists at that path.
                    StreamUtils.Copy(zipStream, streamWriter, buffer);
                }
            }
        }

        public static string ReadEntryAsString(this ZipFile zipFile, string name)
        {
            // Decodes the entry bytes directly as UTF-8 and does no gzip check.
            return ReadEntry(zipFile, name).GetUTF8String();
        }
        
        public static byte[] ReadEntry(this ZipFile zipFile, string name)
        {
            return ReadEntry(zipFile, zipFile.GetEntry(name));
        }

        /// <summary>
        /// Reads the whole entry into memory, so large entries take their full size in RAM.
        /// </summary>
        static byte[] ReadEntry(this ZipFile zipFile, ZipEntry entry)
        {
            using (var memStream = new MemoryStream())
            {
                var stream = zipFile.GetInputStream(entry);

                stream.CopyTo(memStream);
                return memStream.ToArray();
            }
        }
    }
}
