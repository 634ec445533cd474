using UnityEngine;

/// <summary>
/// Android Mock
/// </summary>
public class SimulateSDKMock : SimulateSDK
{
    /// <summary>
    /// 显示、隐藏SDK调参界面
    /// </summary>
    /// <param name="show">If set to <c>true</c> show.</param>
    public override void ShowSimulateUI(bool show)
    {
        // Only logs the request; no UI is shown or hidden.
        Debug.Log(string.Format("SDK Mock: ShowSimulateUI {0}", show));
    }

    /// <summary>
    /// Set rain strength.
    /// </summary>
    /// <param name="value">0~1</param>
    public override void SetRainStrength(float value)
    {
        // Logs the value as given, without clamping it to 0~1.
        Debug.Log(string.Format("SDK Mock: SetRainStrength {0}", value));
    }

    /// <summary>
    /// Set snow strength.
    /// </summary>
    /// <param name="value">0~1</param>
    public override void SetSnowStrength(float value)
    {
        // As with rain, the value is only logged and not clamped.
        Debug.Log(string.Format("SDK Mock: SetSnowStrength {0}", value));
    }
}
