// Stand-in for UnityEngine.Video's VideoPlayer (engine stand-in): plain; nothing is decoded, so a played video is prepared at once and has no length.
namespace UnityEngine.Video
{
    public class VideoClip : Object
    {
        public double length { get; set; }
    }

    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public event EventHandler prepareCompleted;
        public event EventHandler loopPointReached;
        public event EventHandler started;

        public string url { get; set; }
        public VideoClip clip { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool isLooping { get; set; }
        public bool isPlaying { get; private set; }
        public bool isPaused { get; private set; }
        public bool isPrepared { get; private set; }
        public double time { get; set; }
        public long frame { get; set; } = -1;
        public double length => clip == null ? 0 : clip.length;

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
            isPaused = false;
            started?.Invoke(this);
        }

        public void Pause()
        {
            isPlaying = false;
            isPaused = true;
        }

        public void Stop()
        {
            isPlaying = false;
            isPaused = false;
            isPrepared = false;
            time = 0;
            frame = -1;
        }

        public void SetDirectAudioVolume(ushort trackIndex, float volume)
        {
        }
    }
}
