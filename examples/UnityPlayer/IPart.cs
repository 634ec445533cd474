namespace UnityPlayer
{
    /// <summary>
    /// One part of the Unity application that the player can run (--part=Name). Start creates the GameObjects with
    /// the part's start components, as the part's scene would hold them; Update is called after each frame and
    /// says when the part has done its work. Each part is a class in Parts/; the player finds them by this interface.
    /// </summary>
    public interface IPart
    {
        string Name { get; }

        void Start(string[] args);

        bool Update(int frame);
    }
}
