namespace WelmeTor.UnityApp
{
    // The user tools that UserToolManager switches between.
    public enum UserToolType
    {
        None,
        Teleport,
        Comment,
        ScreenShot,
        SectionCut,
        AxisMeasurement,
        TwoPointsMeasurement,
        FreeHandAnnotation,
        CreateAndPlace,
        Inspector,
        SunPlacement,
        Ruler
    }
}
