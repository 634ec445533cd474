/*
 * Converts between lowercase backend ID strings and the Backend enum. Matching is exact and
 * case-sensitive, so "BIM360" or null gives Backend.Invalid, and GetBackendID returns null for
 * Invalid or any unlisted value; only the four listed IDs survive a round trip.
 */
namespace WelmeTor.Common.Hub
{
    public static class HubUtils
    {
        public static Backend GetBackend(string backendString)
        {
            switch (backendString)
            {
            case "bim360":
                return Backend.BIM360;
            case "welmetor":
                return Backend.WelmeTor;
            case "bimtrack":
                return Backend.BIMTrack;
            case "fulcrum":
                return Backend.Fulcrum;
            }

            return Backend.Invalid;
        }

        public static string GetBackendID(Backend backend)
        {
            switch (backend)
            {
            case Backend.BIM360:    return "bim360";
            case Backend.WelmeTor:  return "welmetor";
            case Backend.BIMTrack:  return "bimtrack";
            case Backend.Fulcrum:   return "fulcrum";
            default:
                return null;
            }
        }
    }
}
