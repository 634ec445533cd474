/*
 * Pairs an ID with a URL string.
 */
namespace WelmeTor.Common.Hub
{
    public class ShortenedURLData
    {
        public string ID;
        public string URL;
    }
}
