// Stand-in for UnityEngine.KeyCode: the keys that the project's code asks for.
namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56,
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
        Y = 121,
        Z = 122,
        Delete = 127,
        KeypadEnter = 271,
        UpArrow = 273, DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        PageUp = 280, PageDown = 281,
        F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291,
        LeftShift = 304,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308,
        AltGr = 313,
        JoystickButton0 = 330, JoystickButton2 = 332, JoystickButton9 = 339, JoystickButton14 = 344, JoystickButton15 = 345
    }
}
