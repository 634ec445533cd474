/*
 * Hub services a project can come from; Invalid is the zero default.
 */
namespace WelmeTor.Common.Hub
{
    public enum Backend
    {
        Invalid = 0,
        WelmeTor = 1,
        BIM360 = 2,
        BIMTrack = 3,
        Fulcrum = 4
    }
}
