/*
 * Face culling choices for materials; Off, the zero value, is the default.
 */
namespace WelmeTor.FileStream.MaterialConverter
{
    public enum CullMode
    {
        Off = 0,
        Front = 1,
        Back = 2,
    }
}
