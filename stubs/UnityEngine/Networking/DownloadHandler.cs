// Stand-in for UnityEngine.Networking.DownloadHandler and DownloadHandlerBuffer: the answer's bytes.
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        internal byte[] m_Data = new byte[0];

        public byte[] data => m_Data;
        public string text => Encoding.UTF8.GetString(m_Data);
        public bool isDone => true;
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }
}
