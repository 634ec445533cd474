/*
 * Keeps game objects with normalised time windows and sets each one active or inactive when a
 * current time is applied.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WelmeTor.Integration.Unity
{
    public class SequenceList
    {
        /// <summary>
        /// Each object is visible from normalisedStartTime through normalisedRemoveEndTime; these
        /// are the two values stored per entry.
        /// </summary>
        public void AddObject(GameObject gameObject, float normalisedStartTime, float normalisedEndTime,
            float normalisedRemoveStartTime, float normalisedRemoveEndTime)
        {
            _timeSequence.Add(new Sequence()
                {StartTime = normalisedStartTime, RemovedEndTime = normalisedRemoveEndTime, GameObject = gameObject});
        }

        public void SetCurrentSequence(float normalisedTime)
        {
            foreach (var sequence in _timeSequence)
            {
                // Both bounds are inclusive: a window of 0.2 to 0.6 shows its object at 0.2 and at
                // 0.6 and hides it at 0.61.
                sequence.GameObject.SetActive(sequence.StartTime <= normalisedTime &&
                                              sequence.RemovedEndTime >= normalisedTime);
            }
        }

        private List<Sequence> _timeSequence = new List<Sequence>();

        /// <summary>
        /// A struct, so entries are copied into the list; they are not modified after being added.
        /// </summary>
        private struct Sequence
        {
            public float StartTime;
            public float RemovedEndTime;
            public GameObject GameObject;
        }
    }
}
