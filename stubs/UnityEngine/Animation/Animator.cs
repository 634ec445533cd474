// Stand-in for UnityEngine.Animator: keeps the parameters and IK goals that scripts set (no animation is played).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        private readonly Dictionary<string, bool> m_Bools = new Dictionary<string, bool>();
        private readonly HashSet<string> m_Triggers = new HashSet<string>();
        private readonly Dictionary<AvatarIKGoal, Vector3> m_IKPositions = new Dictionary<AvatarIKGoal, Vector3>();
        private readonly Dictionary<AvatarIKGoal, float> m_IKWeights = new Dictionary<AvatarIKGoal, float>();

        public float speed { get; set; } = 1f;

        public void SetFloat(string name, float value) => m_Floats[name] = value;
        public float GetFloat(string name) => m_Floats.TryGetValue(name, out var v) ? v : 0f;
        public void SetBool(string name, bool value) => m_Bools[name] = value;
        public bool GetBool(string name) => m_Bools.TryGetValue(name, out var v) && v;
        public void SetTrigger(string name) => m_Triggers.Add(name);
        public void ResetTrigger(string name) => m_Triggers.Remove(name);
        public void SetIKPosition(AvatarIKGoal goal, Vector3 position) => m_IKPositions[goal] = position;
        public Vector3 GetIKPosition(AvatarIKGoal goal) => m_IKPositions.TryGetValue(goal, out var v) ? v : Vector3.zero;
        public void SetIKPositionWeight(AvatarIKGoal goal, float weight) => m_IKWeights[goal] = weight;
        // a humanoid's bones: the transforms under the animator named after them (e.g. "LeftFoot"), or none
        public Transform GetBoneTransform(HumanBodyBones bone) => System.Linq.Enumerable.FirstOrDefault(GetComponentsInChildren<Transform>(true), t => t.name == bone.ToString());
        public Vector3 bodyPosition { get; set; }
        public void SetIKRotation(AvatarIKGoal goal, Quaternion rotation) { }
        public void SetIKRotationWeight(AvatarIKGoal goal, float weight) { }
        public void SetLookAtPosition(Vector3 position) { }
        public void SetLookAtWeight(float weight) { }
    }
}
