// Stand-in for DOTween Pro's DOTweenAnimation: a tween set up in the inspector (here: a local move on Y to endValueFloat),
// played forward to its end value or backward to its start.
using UnityEngine;

namespace DG.Tweening
{
    public class DOTweenAnimation : MonoBehaviour
    {
        public float endValueFloat;
        public float duration = 0.3f;
        private float startValue;
        private bool started;

        private Tweener To(float value)
        {
            if (!started) { startValue = transform.localPosition.y; started = true; }
            return transform.DOLocalMoveY(value, duration);
        }

        public void DOPlayForward() { To(endValueFloat); }

        public void DOPlayBackwards() { To(started ? startValue : transform.localPosition.y); }
    }
}
