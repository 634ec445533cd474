// Stand-in for the Online Maps core's manager of interactive elements (absent from the repository): holds the items
// and their map.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract partial class OnlineMapsInteractiveElementManager<T, U> : MonoBehaviour, IEnumerable<U>
    where T : OnlineMapsInteractiveElementManager<T, U>
{
    protected static T _instance;
    public List<U> items = new List<U>();

    public static T instance { get { return _instance; } }

    public OnlineMaps map;
    public OnlineMaps Instance { get { return map; } }
    public OnlineMaps MapInstance { get { return map; } }

    public IEnumerator<U> GetEnumerator() { return items.GetEnumerator(); }
    IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

    protected virtual void OnEnable()
    {
        _instance = (T)this;
        if (map == null) map = GetComponent<OnlineMaps>();
    }
    protected virtual void OnDisable() { }
    protected virtual void Start() { }
    protected virtual void Update() { }
}
