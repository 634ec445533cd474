using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Must call SimulateSDK.GetInstance() to get singleton instance on mobile.
/// </summary>
public abstract class SimulateSDK : MonoBehaviour {
	private static SimulateSDK _instance;

    [HideInInspector]
    public UnityEvent onRainStrengthValueChange; 

    [HideInInspector]
    public UnityEvent onSnowStrengthValueChange;

	public static SimulateSDK GetInstance() {
		// Unity's overloaded != treats a destroyed instance as null, so a destroyed cached
		// singleton triggers a fresh search.
		if (_instance != null) {
			return _instance;
		}

		// Yields null when no active subclass is in the scene; nothing gets cached then, so later
		// calls search again.
		_instance = FindObjectOfType<SimulateSDK>();
		return _instance;
	}
    /// <summary>
    /// 显示、隐藏文字
    /// </summary>
    /// <param name="show">If set to <c>true</c> show.</param>
    public abstract void ShowSimulateUI(bool show);
   
    /// <summary>
    /// Set rain strength.
    /// </summary>
    /// <param name="value">0~1</param>
    public abstract void SetRainStrength (float value);

    /// <summary>
    /// Set snow strength.
    /// </summary>
    /// <param name="value">0~1</param>
    public abstract void SetSnowStrength(float value);
  
}
