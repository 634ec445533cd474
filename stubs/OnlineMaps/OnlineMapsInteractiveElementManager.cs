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

    public IEnumerator<U> GetEnumerator() { return items.GetEnumerator(); }
    IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

    protected virtual void OnEnable() { _instance = (T)this; }
    protected virtual void OnDisable() { }
    protected virtual void Start() { }
    protected virtual void Update() { }
}
