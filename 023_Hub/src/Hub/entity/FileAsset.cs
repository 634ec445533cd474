/*
 * Pairs a file name with a URL string.
 */
namespace WelmeTor.Common.Hub
{
    public class FileAsset
    {
        public string FileName;
        public string URL;
    }
}
