using Newtonsoft.Json;

namespace WelmeTor.Common.Hub
{
    /// <summary>
    /// Basic information about a shortened saved url.
    /// </summary>
    public class ShortenedURLData
    {
        /// <summary>
        /// Shortened URL ID
        /// </summary>
        public string ID;

        /// <summary>
        /// Redirected URL
        /// </summary>
        public string URL;
    }
}
