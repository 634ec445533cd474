// Stand-in for UnityEngine.KeyCode: the keys that the project's code asks for.
namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Return = 13,
        Escape = 27,
        A = 97,
        D = 100,
        M = 109,
        N = 110,
        P = 112,
        S = 115,
        W = 119,
        Z = 122,
        KeypadEnter = 271,
        RightArrow = 275,
        LeftArrow = 276,
        LeftShift = 304
    }
}
