/// <summary>
/// Sets and gets a Unity material's float shader property "_SmoothnessValue"; both methods must use
/// that same name.
/// </summary>
public static class MaterialSmoothness
{
    public static void SetSmoothness(UnityEngine.Material material, float value) => material.SetFloat("_SmoothnessValue", value);

    public static float GetSmoothness(UnityEngine.Material material) => material.GetFloat("_SmoothnessValue");
}
