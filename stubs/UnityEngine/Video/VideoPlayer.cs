// Stand-in for UnityEngine.Video's VideoPlayer (engine stand-in): plain; nothing is decoded, so a played video is prepared at once.
namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public event EventHandler prepareCompleted;
        public event EventHandler started;
        public bool isPlaying { get; private set; }
        public bool isPrepared { get; private set; }
        public long frame { get; set; } = -1;

        /// <summary>
        /// Prepares at once and raises prepareCompleted inside the call, unlike Unity, which
        /// prepares asynchronously and raises it later.
        /// </summary>
        public void Prepare()
        {
            if (!isPrepared)
            {
                isPrepared = true;
                prepareCompleted?.Invoke(this);
            }
        }

        public void Play()
        {
            Prepare();
            isPlaying = true;
            started?.Invoke(this);
        }

        public void Pause()
        {
            isPlaying = false;
        }

        public void Stop()
        {
            isPlaying = false;
            isPrepared = false;
            frame = -1;
        }

        public void SetDirectAudioVolume(ushort trackIndex, float volume)
        {
        }
    }
}
