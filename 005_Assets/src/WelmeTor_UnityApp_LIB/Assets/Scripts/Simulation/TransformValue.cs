/*
 * Holds a plain serializable copy of a pose that does not follow the Transform afterwards.
 */
using System;
using UnityEngine;

namespace WelmeTor.UnityApp.Simulation
{
    [Serializable]
    public struct TransformValue
    {
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 scale;

        public TransformValue(Transform transform)
        {
            // Position and rotation are world-space but scale is localScale, so under a scaled
            // parent the stored values mix spaces.
            position = transform.position;
            rotation = transform.rotation;
            scale = transform.localScale;
        }

        public TransformValue(Vector3 position, Quaternion rotation, Vector3 scale)
        {
            this.position = position;
            this.rotation = rotation;
            this.scale = scale;
        }
    }
}
