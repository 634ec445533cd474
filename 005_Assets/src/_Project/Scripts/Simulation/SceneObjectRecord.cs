/*
 * Holds one imported scene object, its GPU instancing prototype (null at construction) and a list
 * of its child scene objects.
 */
using System.Collections.Generic;
using GPUInstancer;
using UnityEngine;
using WelmeTor.UnityApp.Simulation;

/// <summary>
/// A Bridge imported asset object.
/// </summary>
public class SceneObjectRecord
{
    public GameObject SceneObject;
    public GPUInstancerPrefabPrototype Prototype;
    public List<SceneGameObject> Children;

    /// <summary>
    /// Read from SceneObject on each access, so SceneObject must be set; a null reference throws.
    /// </summary>
    public long InstanceId
    {
        get { return SceneObject.GetInstanceID(); }
    }

    public SceneObjectRecord(GameObject _uAssetGameObject)
    {
        SceneObject = _uAssetGameObject;
        Prototype = null;
        Children = new List<SceneGameObject>();
    }
}
