// The photo download under the names that the place results call it.
public partial class PlacePhotoRequest2
{
    /// <summary>
    /// Every variant passes its arguments unchanged to Download, with null limits passed on as
    /// null. The number in the name changes nothing.
    /// </summary>
    public static PlacePhotoRequest2 PhotoUrlVariant03(string key, string photoReference, int? maxWidth = null, int? maxHeight = null) { return Download(key, photoReference, maxWidth, maxHeight); }
    public static PlacePhotoRequest2 PhotoUrlVariant06(string key, string photoReference, int? maxWidth = null, int? maxHeight = null) { return Download(key, photoReference, maxWidth, maxHeight); }
    public static PlacePhotoRequest2 PhotoUrlVariant20(string key, string photoReference, int? maxWidth = null, int? maxHeight = null) { return Download(key, photoReference, maxWidth, maxHeight); }
    public static PlacePhotoRequest2 PhotoUrlVariant22(string key, string photoReference, int? maxWidth = null, int? maxHeight = null) { return Download(key, photoReference, maxWidth, maxHeight); }
    public static PlacePhotoRequest2 PhotoUrlVariant26(string key, string photoReference, int? maxWidth = null, int? maxHeight = null) { return Download(key, photoReference, maxWidth, maxHeight); }
    public static PlacePhotoRequest2 PhotoUrlVariant35(string key, string photoReference, int? maxWidth = null, int? maxHeight = null) { return Download(key, photoReference, maxWidth, maxHeight); }
    public static PlacePhotoRequest2 PhotoUrlVariant41(string key, string photoReference, int? maxWidth = null, int? maxHeight = null) { return Download(key, photoReference, maxWidth, maxHeight); }
}
