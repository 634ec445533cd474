// Stand-in for DOTween's Tween: something that runs over time once started, advanced each frame by DOTween's runner.
namespace DG.Tweening
{
    public abstract class Tween
    {
        internal bool killed;
        internal bool speedBased;
        internal bool isPlaying = true;
        internal bool inSequence;

        /// <summary>Advances by dt seconds; returns the time left over once the tween has finished, else a negative number.</summary>
        internal abstract float Advance(float dt);

        internal abstract bool IsComplete { get; }

    }
}
