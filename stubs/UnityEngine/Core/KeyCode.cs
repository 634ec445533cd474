// Stand-in for UnityEngine.KeyCode: the keys that the project's code asks for.
namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Return = 13,
        Escape = 27,
        Alpha1 = 49,
        Alpha2 = 50,
        Alpha3 = 51,
        Alpha4 = 52,
        A = 97,
        B = 98,
        C = 99,
        D = 100,
        E = 101,
        F = 102,
        G = 103,
        M = 109,
        N = 110,
        P = 112,
        Q = 113,
        S = 115,
        V = 118,
        W = 119,
        Z = 122,
        KeypadEnter = 271,
        RightArrow = 275,
        LeftArrow = 276,
        F2 = 283,
        F3 = 284,
        F6 = 287,
        LeftShift = 304,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308,
        AltGr = 313
    }
}
