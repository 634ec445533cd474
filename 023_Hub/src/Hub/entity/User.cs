/*
 * User with names, an integer ID and OAuth records keyed by backend name; GetOAuth returns the
 * record for one of the four listed backends, or null when the backend is not listed or has no
 * entry.
 */
using System.Collections.Generic;


namespace WelmeTor.Common.Hub
{
    public class User
    {
        public string               FirstName = null;
        public string               LastName = null;
        public int                  ID = 0;
        public Dictionary<string, OAuth>   OAuth = null;

        public OAuth GetOAuth(string backend)  => GetOAuth(HubUtils.GetBackend(backend));

        public OAuth GetOAuth(Backend backend)
        {
            // Keys are enum member names, not HubUtils IDs: "bim360" maps to Backend.BIM360 and
            // looks up "BIM360". The dictionary is read only for listed backends, so it must be
            // assigned before such a call.
            string b = backend.ToString();

            switch (backend)
            {
            case Backend.BIM360:
            case Backend.WelmeTor:
            case Backend.BIMTrack:
            case Backend.Fulcrum:
                if (OAuth.ContainsKey(b))
                    return OAuth[b];
                break;
            }

            return null;
        }
    }
}
