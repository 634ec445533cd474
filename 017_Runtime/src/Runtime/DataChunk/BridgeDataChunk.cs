/*
 * Provides a name-keyed property bag that chunk types build their properties on. Values are stored
 * as objects under the property name, with a default returned when absent. CopyFrom merges another
 * chunk's entries into this one.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WelmeTor.UnityApp.Bridge
{
    public class BridgeDataChunk
    {
        private readonly Dictionary<string, object> _props =
            new Dictionary<string, object>();

        public int VeldeVoComType
        {
            get => GetProp<int>(nameof(VeldeVoComType));
            set => SetProp(nameof(VeldeVoComType), value);
        }

        public int VeldeVoVectorId
        {
            get => GetProp<int>(nameof(VeldeVoVectorId));
            set => SetProp(nameof(VeldeVoVectorId), value);
        }
        /// <summary>
        /// Merges shallowly: matching keys are overwritten, keys only here are kept, and reference
        /// values such as lists end up shared between both chunks.
        /// </summary>
        public void CopyFrom(BridgeDataChunk chunk)
        {
            if (chunk == null)
            {
                return;
            }
            foreach (KeyValuePair<string, object> pair in chunk._props)
            {
                _props[pair.Key] = pair.Value;
            }
        }

        /// <summary>
        /// A null name stores nothing and returns default(T) instead of the value.
        /// </summary>
        public T SetProp<T>(string propName, T value)
        {
            if (propName == null)
            {
                return default(T);
            }

            _props[propName] = value;
            return value;
        }

        public T GetProp<T>(
            string propName,
            bool newIfNotExist = false,
            T defaultValue = default(T))
        {
            if (_props != null && _props.ContainsKey(propName))
            {
                // The cast unboxes exactly, so a value stored as int and read as float throws
                // InvalidCastException. A null propName makes ContainsKey throw.
                return (T)_props[propName];
            }

            if (!newIfNotExist)
            {
                return defaultValue;
            }

            if (_props != null)
            {
                _props[propName] = defaultValue;
            }

            return defaultValue;
        }
    }
}
