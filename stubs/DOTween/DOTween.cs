// Stand-in for DOTween's DOTween: makes sequences and holds the running tweens, which its runner advances each frame.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        private static readonly List<Tween> running = new List<Tween>();
        private static DOTweenRunner runner;

        public static Sequence Sequence() => Play(new Sequence());

        internal static T Play<T>(T tween) where T : Tween
        {
            if (runner == null) runner = new GameObject("[DOTween]").AddComponent<DOTweenRunner>();
            running.Add(tween);
            return tween;
        }

        /// <summary>Advances every running tween that no sequence holds by dt seconds (called once a frame).</summary>
        public static void Update(float dt)
        {
            foreach (Tween t in running.ToArray())
            {
                if (t.inSequence) { running.Remove(t); continue; }
                if (!t.killed && t.isPlaying && t.Advance(dt) >= 0f) t.isPlaying = false;
                if (t.killed) running.Remove(t);
            }
        }

        public static int TotalPlayingTweens() => running.FindAll(t => t.IsPlaying()).Count;
    }
}
