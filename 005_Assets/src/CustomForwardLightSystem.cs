/*
 * Keeps a dense list of registered lights (position, color, range), where each Light handle stores
 * its own index into that list. Creating a light appends an entry and assigns its index. Updating
 * overwrites the entry at that index, and removing moves the last entry into the freed slot. The
 * most recently enabled component is reachable through the static Instance.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;

public class CustomForwardLightSystem : MonoBehaviour
{
    public class Light
    {
        public int id;
    }

    private struct LightData
    {
        public Vector3 pos;
        public Color color;
        public float range;
        public Light light;

        public LightData(Vector3 _pos, Color _color, float _range, Light _light)
        {
            pos   = _pos;
            color = _color;
            range = _range; 
            light = _light;
        }
    }

    public static CustomForwardLightSystem Instance;
    List<LightData> _lights = new List<LightData>();

    private void OnEnable()
    {
        Instance = this;
    }
    private void OnDisable()
    {
        // Only clears the reference if this component is still the registered one, so disabling an
        // older component cannot erase a newer one.
        if (Instance == this)
            Instance = null;
    }

    public void RemoveLight(ref Light light)
    {
        var id = light.id;
        // Swap-remove: with 4 lights and id 1, entry 3 moves into slot 1, its handle's id becomes
        // 1, and the list shrinks to 3, so every id still equals its index.
        if (id != _lights.Count - 1)
        {
            _lights[id] = _lights[_lights.Count - 1];
            _lights[id].light.id = id;
        }
        _lights.RemoveAt(_lights.Count - 1);
        // Marks the handle as removed and nulls the caller's variable through the ref parameter.
        light.id = -1;
        light = null;
    }

    public Light CreateOrUpdateLight(Vector3 pos, Color color, float range, Light light = null)
    {
        if (light == null)
        {
            light = new Light();
            light.id = _lights.Count;
            _lights.Add(new LightData(pos, color, range, light));
        } 
        else
        {
            if (light.id < 0) 
                Debug.LogError("something is wrong... light.id < 0");
            _lights[light.id] = new LightData(pos, color, range, light);
        } 
        return light;
    }
}
