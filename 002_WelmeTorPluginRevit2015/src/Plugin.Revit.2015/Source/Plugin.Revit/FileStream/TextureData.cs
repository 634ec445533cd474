/*
 * Holds a named texture's bytes with a file type derived from its extension, plus Batch, which
 * packs an action code and a list of Guids into a flat byte array and reads one back.
 */
using System;

namespace WelmeTor.FileStream
{
  [Obsolete("This is deprecated. Use Asset.")]
  public class TextureData {
    public Guid id;
    public const string DefaultName = "<Unnamed>";
    public string name = DefaultName;
    public FileType fileType;
    public byte[] data;

    public TextureData() { }

    public TextureData(string name, FileType fileType, byte[] data)
    {
      this.name = name;
      this.fileType = fileType;
      this.data = data;
    }

    /// <summary>
    /// A leading dot is dropped and case is ignored, so ".JPEG" and "jpg" both give JPG; null,
    /// empty or any other extension gives Unknown.
    /// </summary>
    public static FileType GetFileTypeFromExtension(string extension)
    {
      if (string.IsNullOrEmpty(extension)) return FileType.Unknown;
      if (extension[0] == '.') extension = extension.Substring(1);
      extension = extension.ToLower();
      switch (extension)
      {
        case "jpg":
        case "jpeg": return FileType.JPG;
        case "png": return FileType.PNG;
        default: return FileType.Unknown;
      }
    }

    public enum FileType
    {
      Unknown, PNG, JPG
    }
  }

  public class Batch
  {
    public readonly BatchAction Action;
    public readonly Guid[] Ids = null;

    public Batch(BatchAction action, Guid[] ids)
    {
      this.Action = action;
      this.Ids = ids;
    }

    /// <summary>
    /// Byte 0 is the action, bytes 1 to 3 are skipped, and each following 16 bytes is one Guid: 36
    /// bytes give (36 - 4) / 16 = 2 ids. Trailing bytes short of 16 are ignored.
    /// </summary>
    public Batch(byte[] bytes)
    {
      Action = (BatchAction)bytes[0];

      var arraySize = (bytes.Length - 4) / 16;
      Ids = new Guid[arraySize];
      for (int i = 0; i < arraySize; ++i)
      {
        var byteArray = new byte[16];
        System.Array.Copy(bytes, i * 16 + 4, byteArray, 0, 16);
        Ids[i] = new Guid(byteArray);
      }
    }

    public byte[] ToByteArray()
    {
      // The three zero bytes after the action pad the header to the 4 bytes that the byte-array
      // constructor skips.
      var bytes = new System.Collections.Generic.List<byte> {
      (byte)Action,
      0, 0, 0
    };
      foreach (var id in Ids)
      {
        bytes.AddRange(id.ToByteArray());
      }
      return bytes.ToArray();
    }
  }


}
