// Stand-in for UnityEngine.SystemLanguage.
namespace UnityEngine
{
    public enum SystemLanguage
    {
        Chinese = 6,
        ChineseSimplified = 40,
        English = 10,
        French = 14,
        German = 15,
        Japanese = 22,
        Portuguese = 28,
        Unknown = 42
    }
}
