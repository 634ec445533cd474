namespace WelmeTor.UnityApp.Simulation
{
    /// <summary>How far a building stands: columns first, then crossbars, ceilings and walls.</summary>
    public enum BuildingStage
    {
        None,
        OnlyColumns,
        ColumnsAndCrossbars,
        ColumnsAndCrossbarsAndCeilings,
        ColumnsAndCrossbarsAndCeilingsAndWalls,
    }
}
