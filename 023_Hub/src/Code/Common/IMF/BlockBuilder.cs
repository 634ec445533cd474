/*
 * A box given by two Vec3 corners, MIN and MAX, which Json.NET serializes through those two fields
 * only.
 */
using Newtonsoft.Json;

namespace WelmeTor.Common.IMF
{
    [JsonObject(MemberSerialization.OptIn)]
    public struct BoundingBox
    {
        [JsonProperty] public Vec3 MIN;
        [JsonProperty] public Vec3 MAX;

        public BoundingBox(Vec3 min, Vec3 max)
        {
            MIN = min;
            MAX = max;
        }
    }
}
