/*
 * Hub client for the "welmetor" backend that downloads a model and parses it into a ModelScene.
 * GetModelReader fetches the URL with the base client's Get and hands the response body to a
 * ModelReader. GetModelScene then awaits that reader's Read.
 */
using Cysharp.Threading.Tasks;
using System;
using System.Net.Http;
using WelmeTor.Common;
using WelmeTor.Common.Hub;
using WelmeTor.Common.Hub.WelmeTor;
using WelmeTor.Common.IMF;
using Material = WelmeTor.Common.IMF.Material;

namespace WelmeTor.Common.Hub.WelmeTor
{
    public class WelmeTorHubClient : HubClient
    {
        // Constructor
        public WelmeTorHubClient(string baseURL, string persistentDataPath, string proxyUrl = null) : base(baseURL, "welmetor", persistentDataPath, proxyUrl) { }

        // Task to get model reader
        public async UniTask<ModelReader> GetModelReader(string modelUrl)
        {
            var response = await Get(modelUrl);
            var dataStream = await response.Content.ReadAsStreamAsync();
            // The reader receives the response body stream together with this client.
            return new ModelReader(this, dataStream);
        }

        // Task to get model scene
        public async UniTask<ModelScene> GetModelScene(string modelUrl)
        {
            ModelReader reader = await GetModelReader(modelUrl);
            if (reader == null) return null;
            return await reader.Read();
        }
    }
}
