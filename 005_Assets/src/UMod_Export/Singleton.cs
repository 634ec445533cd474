/// <summary>
/// Each construction overwrites Instance with the newest object; Instance stays null until one
/// exists.
/// </summary>
public abstract class Singleton<T> where T : Singleton<T>
{
    protected static T instance;

    public static T Instance
    {
        get { return instance; }
    }

    protected Singleton()
    {
        instance = (T)(object)this;
    }
}
