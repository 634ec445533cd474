/*
 * Extension methods on SharpZipLib's ZipFile for extracting an archive to disk and reading one
 * entry into memory as bytes or UTF-8 text. Unzip resolves a base directory, then writes each file
 * entry under it, skipping entries whose resolved path falls outside. ReadEntryAsString builds on
 * ReadEntry, which finds an entry by name and copies its decompressed stream into a byte array.
 */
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
            string baseDirectory = Path.GetFullPath(string.IsNullOrEmpty(outputDirectory) ? "." : outputDirectory);
            // The trailing separator makes the prefix check match whole directory names, so
            // "out2/x" is not taken as inside "out".
            if (!baseDirectory.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                baseDirectory += Path.DirectorySeparatorChar;
            }

            foreach (ZipEntry entry in zipFile)
            {
                if (entry.IsFile)
                {
                    string entryFileName = entry.Name;                    

                    // Manipulate the output filename here as desired.
                    string fullZipToPath = Path.GetFullPath(Path.Combine(outputDirectory ?? string.Empty, entryFileName));
                    // Entries with ".." segments or rooted names resolve outside the base
                    // directory and are skipped without notice.
                    if (!fullZipToPath.StartsWith(baseDirectory, StringComparison.Ordinal))
                    {
                        continue;
                    }

                    byte[] buffer = new byte[4096];    // 4K is optimum
                    Stream zipStream = zipFile.GetInputStream(entry);

                    string directoryName = Path.GetDirectoryName(fullZipToPath);
                    // Entry names may contain folders, and File.Create does not create them, so
                    // the directory is made first.
                    if (string.IsNullOrEmpty(directoryName) == false)
                    {
                        Directory.CreateDirectory(directoryName);
                    }

                    // Unzip file in buffered chunks. This is just as fast as unpacking to a buffer the full size
                    // of the file, but does not waste memory.
                    // The "using" will close the stream even if an exception occurs.
                    using (System.IO.FileStream streamWriter = File.Create(fullZipToPath))
                    {
                        // File.Create truncates any existing file at the target path, so it is
                        // overwritten.
                        StreamUtils.Copy(zipStream, streamWriter, buffer);
                    }
                }
            }
        }

        public static string ReadEntryAsString(this ZipFile zipFile, string name)
        {
            byte[] buffer = zipFile.ReadEntry(name);
            return buffer.GetUTF8String();
        }

        public static byte[] ReadEntry(this ZipFile zipFile, string name)
        {
            ZipEntry entry = zipFile.GetEntry(name);
            return ReadEntry(zipFile, entry);
        }

        private static byte[] ReadEntry(this ZipFile zipFile, ZipEntry entry)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                var stream = zipFile.GetInputStream(entry);
                stream.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }
    }
}
