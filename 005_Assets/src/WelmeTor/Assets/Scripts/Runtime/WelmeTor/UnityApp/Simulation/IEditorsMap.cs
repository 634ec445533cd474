namespace WelmeTor.UnityApp.Simulation
{
    /// <summary>The map of property editors by member type that the inspector (Sim_GameObjectEditor) resolves through IOC.</summary>
    public interface IEditorsMap
    {
    }
}
