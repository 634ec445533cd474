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
        LeftShift = 304,
        Space = 32,
        Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56,
        E = 101, Q = 113, Y = 121,
        Delete = 127,
        UpArrow = 273, DownArrow = 274,
        PageUp = 280, PageDown = 281,
        F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291,
        LeftControl = 306, LeftAlt = 308,
        JoystickButton0 = 330, JoystickButton2 = 332, JoystickButton9 = 339, JoystickButton14 = 344, JoystickButton15 = 345
    }
}
