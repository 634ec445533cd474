namespace WelmeTor.UnityApp
{
    // The users' colours, in the order of User.COLOR_CODE.
    public enum UserColor
    {
        MANDARIN,
        PINK,
        GREEN,
        CYAN,
        PURPLE,
        RED
    }
}
