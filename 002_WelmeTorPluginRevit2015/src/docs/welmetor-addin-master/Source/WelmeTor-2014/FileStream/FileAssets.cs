/*
 * Stores assets as loose files in one directory, which the constructor creates if it is absent.
 * Names are resolved against that directory, and a write replaces any existing file of the same
 * name.
 */
using System.IO;

// ReSharper disable once CheckNamespace
namespace WelmeTor.FileStream
{
    public class FileAssets
    {
        public readonly string DirectoryPath;

        public FileAssets(string directoryPath)
        {
            DirectoryPath = Path.GetFullPath(directoryPath);
            if (!Directory.Exists(DirectoryPath)) Directory.CreateDirectory(DirectoryPath);
        }

        public bool Exist(string fileName)
        {
            var filePath = Path.Combine(DirectoryPath, fileName);
            return File.Exists(filePath);
        }

        public Asset ReadAllBytes(string fileName)
        {
            var filePath = Path.Combine(DirectoryPath, fileName);
            // Throws when the file is missing; the returned Asset keeps only the file name part of
            // fileName.
            return new Asset(fileName, File.ReadAllBytes(filePath));
        }

        public void WriteAllBytes(Asset asset)
        {
            File.WriteAllBytes(Path.Combine(DirectoryPath, asset.Name), asset.Data);
        }
    }
}
