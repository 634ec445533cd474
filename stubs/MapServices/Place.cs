// Map-services stand-in: a place of the data folder's list (places.txt: name;latitude;longitude;types;address).
namespace WelmeTor.MapServices
{
    public class Place
    {
        public string Name;
        public double Latitude;
        public double Longitude;
        public string[] Types;
        public string Address;
        public string Id;
    }
}
