/*
 * Provides the BIMTrack hub client as one lazily created instance, built with the app's persistent
 * data path and the hub proxy, and copies every token update into HubGlobal so the rest of the app
 * shares the credentials set on this client.
 */
using WelmeTor.Common.Hub.BIMTrack;

namespace WelmeTor.UnityApp
{
    public class BIMTrackHubClient : WelmeTor.Common.Hub.BIMTrack.BIMTrackHubClient
    {
        private static BIMTrackHubClient _instance;

        private BIMTrackHubClient(string baseURL) : base(baseURL, UnityEngine.Application.persistentDataPath,
            HubGlobal.Proxy)
        {
        }

        /// <summary>
        /// Built on first access from ServerURL, or else from the staging or production address
        /// chosen by HubGlobal.IsStaging, and then cached for all later reads.
        /// </summary>
        public static BIMTrackHubClient Instance
        {
            get
            {
                if (_instance != null)
                    return _instance;

                if (HubGlobal.IsStaging)
                    _instance =
                        new BIMTrackHubClient(
                            ServerURL ?? (HubGlobal.IsStaging ? "https://staging-api.issuehub.example/v1" : "https://api.issuehub.example/v1"));
                else
                    _instance = new BIMTrackHubClient(ServerURL ?? "https://api.issuehub.example/v1");

                return _instance;
            }
        }


        public override void SetTokens(string token, string refreshToken)
        {
            base.SetTokens(token, refreshToken);
            HubGlobal.SetTokens(token, refreshToken);
        }
    }
}
