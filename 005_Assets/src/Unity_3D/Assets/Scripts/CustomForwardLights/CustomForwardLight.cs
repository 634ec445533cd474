/*
 * While enabled, registers a light with the shared light system at this object's position, color
 * and range, passing its previous handle back in; the position is read only on enable, and the
 * light is removed on disable.
 */
using UnityEngine;

public class CustomForwardLight : MonoBehaviour
{
    public float range = 4;
    public Color color = Color.white;

    CustomForwardLightSystem.Light _light;

    void OnEnable()
    {
        _light = CustomForwardLightSystem.Instance.CreateOrUpdateLight(gameObject.transform.position, color, range, _light);
    }

    void OnDisable()
    {
        CustomForwardLightSystem.Instance.RemoveLight(ref _light);
    }
}
