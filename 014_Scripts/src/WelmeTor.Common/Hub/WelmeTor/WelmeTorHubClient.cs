/*
 * Downloads a zipped model with the base client's Get and passes the response stream to
 * ModelReader, which extracts it under PersistentDataPath. GetModelScene chains this with
 * ModelReader.Read to return a loaded scene.
 */
using Cysharp.Threading.Tasks;
using System.IO;

namespace WelmeTor.Common.Hub.WelmeTor
{
    public class WelmeTorHubClient : HubClient
    {
        public WelmeTorHubClient(string baseURL, string persistentDataPath, string proxyUrl = null) : base(baseURL,
            "welmetor", persistentDataPath, proxyUrl)
        {
        }

        public async UniTask<ModelReader> GetModelReader(string modelUrl)
        {
            var response = await Get(modelUrl);
            Stream stream = await response.Content.ReadAsStreamAsync();

            return new ModelReader(this, stream);
        }

        public async UniTask<ModelScene> GetModelScene(string modelUrl)
        {
            var reader = await GetModelReader(modelUrl);

            if (reader == null)
            {
                return null;
            }

            return await reader.Read();
        }
    }
}
