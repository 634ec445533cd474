// Stand-in for UnityEngine.Networking.UploadHandler: the request's body.
namespace UnityEngine.Networking
{
    public class UploadHandler
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; } = "application/octet-stream";
    }
}
