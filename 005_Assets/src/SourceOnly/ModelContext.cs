/*
 * Gives a GameObject an ObsDict built lazily from StartValues in assertInited. With IsChildContext
 * on, Update stores that dictionary in the nearest ModelContext above under this object's name,
 * and RemoveFromParent takes it out again. With DebugInUnity on, an ObserverHandler is polled each
 * frame and the keys are mirrored into DebugValues; inspector edits are pushed back with Set and
 * changes made elsewhere refresh the text.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Globalization;

/**
 * This class was just a test when i toyed with the idea of adding a model context to each model
 * this could be changed to any kind of map really.
 */
public class ModelContext : MonoBehaviour, ObsDict.IObserverCallback
{
    public bool IsChildContext;
    RenderTools.CheckForUpdate<bool> _IsChildContext;

    public bool DebugInUnity;
    RenderTools.CheckForUpdate<bool> _DebugInUnity;

    [Serializable]
    public class ValueUI
    {
        public string Key = "";
        public string Value = "";
        [HideInInspector]
        public string PrevValue = "";
        public bool IsNumber = true;
    }
    public List<ValueUI> StartValues = new List<ValueUI>();

    public List<ValueUI> DebugValues = new List<ValueUI>();
    ObsDict _dict;
    ObsDict.ObserverHandler _obs;
    ModelContext _parentCtx;

    public ObsDict GetObsDict()
    {
        assertInited();
        return _dict;
    }

    /// <summary>
    /// IsNumber values go through float.Parse with the invariant culture and text such as "abc"
    /// throws FormatException; otherwise exactly "true" or "false" become bool and other text stays
    /// a string. A repeated key keeps its first value, since Add only warns.
    /// </summary>
    private void assertInited()
    {
        if (_dict == null)
        {
            _DebugInUnity.Reset();
            _IsChildContext.Reset();

            _dict = new ObsDict();
            foreach (var startValue in StartValues)
            {
                _dict.Add(startValue.Key,
                    startValue.IsNumber
                    ? (object)float.Parse(startValue.Value, CultureInfo.InvariantCulture)
                    : (startValue.Value == "true"
                        ? (object)true
                        : (startValue.Value == "false"
                            ? (object)false
                            : (object)startValue.Value)));
            }
        }
    }
    private void OnEnable()
    {
        assertInited();
    }
    void RemoveFromParent()
    {
        if (_parentCtx)
        {
            _parentCtx.GetObsDict().Remove(name);
            _parentCtx = null;
            _IsChildContext.LastValue = false;
        }
    }
    /// <summary>
    /// Clearing _obs lets Update create a fresh handler when the component is enabled again with
    /// DebugInUnity on.
    /// </summary>
    private void OnDisable()
    {
        RemoveFromParent();
        if (_obs != null)
        {
            _obs.StopListening();
            _obs = null;
        }
    }
    /// <summary>
    /// The handler created in Update has no callback and stores changes for polling, so this is not
    /// called from there.
    /// </summary>
    void ObsDict.IObserverCallback.OnChange(ObsDict.Event e)
    {
    }
    private void Update()
    {
        if (_IsChildContext.WasUpdated(IsChildContext))
        {
            if (IsChildContext)
            {
                // The search starts at the parent so this object's own context is not found.
                _parentCtx = transform.parent.GetComponentInParent<ModelContext>();
                // SetOrAdd replaces an entry of the same name instead of warning.
                _parentCtx.GetObsDict().SetOrAdd(name, _dict);
            }
            else
            {
                RemoveFromParent();
            }
        }
        if (_DebugInUnity.WasUpdated(DebugInUnity) || (DebugInUnity && _obs == null))
        {
            if (DebugInUnity)
            {
                _obs = new ObsDict.ObserverHandler();
                // AddListener replays the present values as Add events by default.
                _dict.AddListener(_obs);
            }
            else
            {
                DebugValues.Clear();
            }
        }

        if (DebugInUnity)
        {
            var keys = _dict.GetKeys();
            // Consumes the batch, so each change is seen in one frame only.
            var events = _obs.GetChanges();
            bool recreateWholeList = keys.Count != DebugValues.Count;
            if (!recreateWholeList)
            {
                // if key changes or new
                for (var i = 0; i < DebugValues.Count; i++)
                {
                    var valueUI = DebugValues[i];
                    var key = valueUI.Key;
                    // user might have editet the key
                    if (keys[i] != DebugValues[i].Key)
                    {
                        // Rows are matched by position against the insertion-ordered keys, so an
                        // edited key or any reorder rebuilds the whole list.
                        recreateWholeList = true;
                        break;
                    }
                    // user might have editet the value
                    if (valueUI.Value != valueUI.PrevValue)
                    {
                        object rv = null;
                        try
                        {
                            // The text is converted to the type of the current value, such as "2"
                            // to float for a float entry; PrevValue is updated even on failure, so
                            // a bad text is tried only once.
                            rv = Convert.ChangeType(valueUI.Value, _dict.Get(key).GetType());
                            _dict.Set(key, rv);
                        }
                        catch
                        {
                            Debug.Log("ModelContext DebugInUnity, could not convert text \"" + valueUI.Value + "\" to type " + _dict.Get(key).GetType());
                        }
                        valueUI.PrevValue = valueUI.Value;
                    }
                    // Some other code might have changed the ctx, and we need to refresh the UI
                    if (events.ContainsKey(key))
                    {
                        // Events are keyed by property key, so one lookup tells whether this value
                        // changed since the last frame.
                        valueUI.Value = _dict.GetAsString(key);
                        valueUI.PrevValue = valueUI.Value;
                    }
                }
            }
            if (recreateWholeList)
            {
                DebugValues.Clear();
                foreach (var key in keys)
                {
                    var mv = new ValueUI();
                    mv.Key = key;
                    mv.Value = _dict.GetAsString(key);
                    mv.PrevValue = mv.Value;
                    // Only float values are flagged as numbers.
                    mv.IsNumber = _dict.Get(key).GetType() == typeof(float);
                    DebugValues.Add(mv);
                }
            }
        }
    }

    class ReactiveValue<T>
    {
        public string BindingName;
        public string PhotonPropertyName = "";
    }
}
