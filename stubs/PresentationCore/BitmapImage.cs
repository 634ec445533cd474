// Stand-in for WPF (System.Windows.Media.Imaging): a bitmap read from a stream. It keeps the encoded bytes
// (nothing is drawn). Not Microsoft code; written from the add-ins' calls.
using System.ComponentModel;
using System.IO;

namespace System.Windows.Media.Imaging
{
    public sealed class BitmapImage : ImageSource, ISupportInitialize
    {
        public Stream StreamSource { get; set; }
        public BitmapCacheOption CacheOption { get; set; }

        /// <summary>Stand-in: the encoded image, read when OnLoad asks for it at EndInit.</summary>
        public byte[] Bytes { get; private set; }

        public void BeginInit() { }

        public void EndInit()
        {
            if (CacheOption != BitmapCacheOption.OnLoad || StreamSource == null) return;
            using (var copy = new MemoryStream())
            {
                StreamSource.CopyTo(copy);
                Bytes = copy.ToArray();
            }
        }
    }
}
