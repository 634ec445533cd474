/*
 * Exposes one lazily created BIM360 hub client that caches under a temp-folder path and targets
 * the US region.
 */
using System.IO;
using WelmeTor.Common.Hub.BIM360;

namespace WelmeTor.Common.Options
{
    public class BIM360HubClient : Common.Hub.BIM360.BIM360HubClient
    {
        public static bool AppProdMode = true;

        public static readonly string CachePath = Path.Combine(Path.GetTempPath(), "welmetor", "bim360");

        static BIM360HubClient _instance;

        BIM360HubClient(string baseURL) : base(baseURL, CachePath, Region.US, null)
        {
            
        }
        
        public static BIM360HubClient Instance
        {
            get
            {
                if (_instance != null)
                    return _instance;

                // The URL is fixed on first access: an explicit ServerURL wins, otherwise
                // AppProdMode picks production or staging, so set it beforehand.
                _instance = new BIM360HubClient(ServerURL ?? (AppProdMode ? HubServerProd : HubServerStaging));
                return _instance;   
            }
        }
    }
}
