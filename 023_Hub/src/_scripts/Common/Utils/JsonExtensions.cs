/*
 * Reads the leading elements of a JSON array as floats into 2-, 3- or 4-component vectors. Each
 * needs at least that many numeric elements, and any further elements are ignored.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WelmeTor.Common.IMF
{
    public static class JArrayExtensions
    {
        public static Vec2 AsVec2(this JArray jarray)
        {
            return new Vec2((float)jarray[0], (float)jarray[1]);
        }
        
        
        public static Vec3 AsVec3(this JArray jarray)
        {
            return new Vec3((float)jarray[0], (float)jarray[1], (float)jarray[2]);
        }
        
        public static Vec4 AsVec4(this JArray jarray)
        {
            return new Vec4((float)jarray[0], (float)jarray[1], (float)jarray[2], (float)jarray[3]);
        }
    }
}
