// Stand-in for DOTween's Sequence: tweens run one after another.
using System.Collections.Generic;

namespace DG.Tweening
{
    public class Sequence : Tween
    {
        private readonly List<Tween> tweens = new List<Tween>();
        private int current;

        public Sequence Append(Tween t)
        {
            t.inSequence = true;
            tweens.Add(t);
            return this;
        }

        internal override bool IsComplete => current >= tweens.Count;

        internal override float Advance(float dt)
        {
            while (current < tweens.Count)
            {
                float left = tweens[current].killed ? dt : tweens[current].Advance(dt);
                if (left < 0f) return -1f;
                dt = left;
                current++;
            }
            return dt;
        }
    }
}
