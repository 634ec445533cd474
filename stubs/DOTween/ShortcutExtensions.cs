// Stand-in for DOTween's shortcut extensions: tweens of a transform's local position and rotation, SetSpeedBased.
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static T SetSpeedBased<T>(this T t, bool isSpeedBased = true) where T : Tween
        {
            t.speedBased = isSpeedBased;
            return t;
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration)
        {
            float from = 0f;
            return DOTween.Play(new Tweener(duration, () => from = target.localPosition.x,
                k => { Vector3 p = target.localPosition; p.x = Mathf.Lerp(from, endValue, k); target.localPosition = p; },
                () => Mathf.Abs(endValue - from)));
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration)
        {
            float from = 0f;
            return DOTween.Play(new Tweener(duration, () => from = target.localPosition.y,
                k => { Vector3 p = target.localPosition; p.y = Mathf.Lerp(from, endValue, k); target.localPosition = p; },
                () => Mathf.Abs(endValue - from)));
        }

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            Quaternion from = Quaternion.identity, to = Quaternion.Euler(endValue);
            return DOTween.Play(new Tweener(duration, () => from = target.localRotation,
                k => target.localRotation = Quaternion.Slerp(from, to, k),
                () => Quaternion.Angle(from, to)));
        }
    }
}
