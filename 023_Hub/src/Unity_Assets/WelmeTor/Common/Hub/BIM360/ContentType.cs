/*
 * Kind of a BIM360 hub entry; None marks strings that GetContentType does not recognise.
 */
namespace WelmeTor.Common.Hub.BIM360
{
    public enum ContentType
    {
        None = 0,
        Folders = 1,
        Items = 2,
        Others = 3
    }
}
