// Stand-in for UMod's runtime library (UMod.ModSettingType): the value type of a mod setting.
namespace UMod
{
    public enum ModSettingType
    {
        Bool,
        Int,
        Float,
        String
    }
}
