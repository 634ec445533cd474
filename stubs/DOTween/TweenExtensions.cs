// Stand-in for DOTween's TweenExtensions: Kill, IsActive and IsPlaying, safe on a tween that is null (never made).
namespace DG.Tweening
{
    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null) return;
            if (complete) t.Advance(float.MaxValue);
            t.killed = true;
        }

        public static bool IsActive(this Tween t) => t != null && !t.killed;

        public static bool IsPlaying(this Tween t) => t != null && !t.killed && t.isPlaying && !t.IsComplete;
    }
}
