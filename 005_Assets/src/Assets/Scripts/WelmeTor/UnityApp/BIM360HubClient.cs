/*
 * Wraps the shared BIM360 hub client as a lazily created single instance for the Unity app, built
 * with the app's persistent data path, the US region and the hub proxy. Every token update goes
 * both to the base client and to HubGlobal, so the rest of the app works with the same
 * credentials. Issue queries always gain the status filters from HubColorManager and always force
 * a refresh.
 */
using Cysharp.Threading.Tasks;
using Common = WelmeTor.Common;

namespace WelmeTor.UnityApp
{
    public class BIM360HubClient : WelmeTor.Common.Hub.BIM360.BIM360HubClient
    {
        /// <summary>
        /// Cached instance: created on the first read of Instance and never replaced afterwards.
        /// </summary>
        private static BIM360HubClient _instance;

        private BIM360HubClient(string baseURL) : base(baseURL,
            UnityEngine.Application.persistentDataPath, WelmeTor.Common.Hub.BIM360.BIM360HubClient.Region.US, HubGlobal.Proxy)
        {
        }

        /// <summary>
        /// Uses ServerURL when it is non-null, otherwise the staging or production address chosen
        /// by HubGlobal.IsStaging; the choice is made only once, so a later change to the staging
        /// flag does not affect an instance that already exists.
        /// </summary>
        public static BIM360HubClient Instance
        {
            get
            {
                if (_instance != null)
                    return _instance;

                if (HubGlobal.IsStaging)
                    _instance =
                        new BIM360HubClient(
                            ServerURL ?? (HubGlobal.IsStaging ? "https://staging-api.issuehub.example/v1" : "https://api.issuehub.example/v1"));
                else
                    _instance = new BIM360HubClient(ServerURL ?? "https://api.issuehub.example/v1");

                return _instance;
            }
        }


        public override void SetTokens(string token, string refreshToken)
        {
            base.SetTokens(token, refreshToken);
            HubGlobal.SetTokens(token, refreshToken);
        }

        public async UniTask<WelmeTor.Common.Hub.FileAsset> UploadProjectViewportScreenshot(string accountName, string projectID,
            UnityEngine.Texture2D texture)
        {
            // The texture is encoded to JPEG bytes and passed to the byte-array overload; callers
            // get only the response's Results, not its status.
            byte[] data = UnityEngine.ImageConversion.EncodeToJPG(texture);

            var resp = await UploadProjectViewportScreenshot(accountName, projectID, data, null);
            return resp.Results;
        }

        public override async UniTask<WelmeTor.Common.HTTP.HttpClient.Response<WelmeTor.Common.Hub.Pagination<WelmeTor.Common.Hub.Issue>>> GetIssues(
            string accountName, string projectID, WelmeTor.Common.HTTP.HttpClient.Query query = null,
            bool forceRefresh = true)
        {
            // A fresh query is created when none is given, so the status filters can still be
            // added.
            if (query == null)
            {
                query = new WelmeTor.Common.HTTP.HttpClient.Query();
            }
            // Calls Add once for each entry in FILTER_LIST, every time under the same
            // filter[status] key.
            foreach (var filter in HubColorManager.FILTER_LIST)
            {
                query.Add("filter[status]", filter);
            }
            // The base call always gets true for forceRefresh, whatever the caller passed.
            return await base.GetIssues(accountName, projectID, query, true);
        }
    }
}
