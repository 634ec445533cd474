using System.IO;

namespace WelmeTor.FileStream
{
    public class Asset
    {
        public string Name;
        public byte[] Data;

        /// <summary>
        /// Defaults to an empty array rather than null, so writing it creates an empty file.
        /// </summary>
        public Asset(string fileName) : this(fileName, new byte[0]){}

        public Asset(string fileName, byte[] data)
        {
            // Only the last path segment is kept. WriteAllBytes therefore writes straight into
            // DirectoryPath, even for an asset that was read through a subfolder path.
            Name = Path.GetFileName(fileName);
            Data = data;
        }
    }

    /// <summary>
    /// Helper class to manipulate files on the file system associated with a Universe.
    /// </summary>
    public class FileAssets
    {
        public readonly string DirectoryPath;

        public FileAssets(string directoryPath)
        {
            // The path is resolved once, so later changes to the working directory do not move the
            // asset folder.
            DirectoryPath = Path.GetFullPath(directoryPath);

            if(!Directory.Exists(DirectoryPath))
            {
                // CreateDirectory also creates any missing parent directories.
                Directory.CreateDirectory(DirectoryPath);
            }
        }

        /// <summary>
        /// Determines whether the specified fileName exists.
        /// </summary>
        /// <returns><c>true</c> if exists the specified fileName; otherwise, <c>false</c>.</returns>
        /// <param name="fileName">The file name associated with the universe.</param>
        public bool Exist(string fileName)
        {
            return File.Exists(Path.Combine(DirectoryPath, fileName));
        }

        /// <summary>
        /// Attempts to open an asset with the given file name and returns byte data.
        /// </summary>
        /// <returns>The asset holding the file's byte data.</returns>
        /// <param name="fileName">The file name associated with the universe.</param>
        public Asset ReadAllBytes(string fileName)
        {
            var filePath = Path.Combine(DirectoryPath, fileName);
            return new Asset(fileName, File.ReadAllBytes(filePath));
        }

        /// <summary>
        /// Attempts to write byte data to an asset with the given file name.
        /// </summary>
        public void WriteAllBytes(Asset asset)
        {
            var filePath = Path.Combine(DirectoryPath, asset.Name);
            File.WriteAllBytes(filePath, asset.Data);
        }
    }
}
