// Stand-in for Unity's VideoPlayer: plays a clip for its length in player time, then raises loopPointReached.
namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public event EventHandler loopPointReached;

        public double length = 1.0;
        public double time;
        public bool playOnAwake = true;
        public bool isPlaying { get; private set; }

        private void Start() { if (playOnAwake) Play(); }

        public void Play() { isPlaying = true; }

        public void Stop() { isPlaying = false; time = 0; }

        private void Update()
        {
            if (!isPlaying) return;
            time += Time.deltaTime;
            if (time < length) return;
            isPlaying = false;
            loopPointReached?.Invoke(this);
        }
    }
}
