using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace WelmeTor.ZipExtractor
{
    // The self-extractor that `package -e` puts in front of a project: the packed file is
    // [this exe][int header length][UTF-8 project name][UTF-8 company name][zip of the viewer and the project].
    class Program
    {
        static int Main(string[] args)
        {
            var self = Path.GetFullPath(typeof(Program).Assembly.Location);
            var tempZip = Path.GetTempFileName();
            try
            {
                string projectName, companyName;
                using (var file = File.OpenRead(self))
                using (var reader = new BinaryReader(file))
                {
                    var headerStart = ImageEnd(reader);
                    file.Position = headerStart;
                    var headerLength = reader.ReadInt32();
                    projectName = ReadUTF8String(reader);
                    companyName = ReadUTF8String(reader);
                    file.Position = headerStart + headerLength;
                    using (var zip = File.Create(tempZip))
                        file.CopyTo(zip);
                }

                var outputDir = Path.Combine(Path.GetDirectoryName(self), string.Join("_", projectName.Split(Path.GetInvalidFileNameChars())));
                Console.WriteLine($"Extracting {projectName} ({companyName})");
                using (var archive = ZipFile.OpenRead(tempZip))
                {
                    foreach (var entry in archive.Entries)
                    {
                        var target = Path.GetFullPath(Path.Combine(outputDir, entry.FullName));
                        if (!target.StartsWith(Path.GetFullPath(outputDir) + Path.DirectorySeparatorChar))
                            continue;
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        if (entry.Name.Length > 0)
                            entry.ExtractToFile(target, true);
                    }
                }
                Console.WriteLine("Extracted to " + outputDir);
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Extraction failed: " + e.Message);
                return 1;
            }
            finally
            {
                File.Delete(tempZip);
            }
        }

        // The end of the PE image (its last section); what follows it was appended by `package -e`.
        static long ImageEnd(BinaryReader reader)
        {
            reader.BaseStream.Position = 0x3C;
            var pe = reader.ReadInt32();
            reader.BaseStream.Position = pe + 6;
            var sections = reader.ReadUInt16();
            reader.BaseStream.Position = pe + 20;
            var optionalHeaderSize = reader.ReadUInt16();
            long end = 0;
            for (var i = 0; i < sections; i++)
            {
                reader.BaseStream.Position = pe + 24 + optionalHeaderSize + i * 40 + 16;
                var rawSize = reader.ReadUInt32();
                var rawPointer = reader.ReadUInt32();
                end = Math.Max(end, rawPointer + rawSize);
            }
            return end;
        }

        static string ReadUTF8String(BinaryReader reader)
        {
            return Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt32()));
        }
    }
}
