namespace WelmeTor.UnityApp
{
    // Who is muted: the session property that a user list item sends and each user applies to itself.
    public class MuteInfo
    {
        public string uiD;
        public bool isMuted;
    }
}
