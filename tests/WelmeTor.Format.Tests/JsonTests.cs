using Newtonsoft.Json;
using WelmeTor.Json;
using Xunit;

namespace WelmeTor.Format.Tests
{
    public class JsonTests
    {
        [Fact]
        public void JsonObjectReadsBackWhatWasWritten()
        {
            var json = JsonConvert.DeserializeObject<JsonObject>("{\"name\":\"wall\",\"size\":[1,2,3]}");
            Assert.Equal("wall", json["name"].AsStringValue);
            // A three-number array read as a vector puts its third number in z.
            Assert.Equal(3f, json["size"].AsArray.AsVector3.z);
            // a number's string form is the number, e.g. a material's value read as text
            Assert.Equal(0.25f.ToString(), JsonConvert.DeserializeObject<JsonObject>("{\"scale\":0.25}")["scale"].AsStringValue);
        }
    }
}
