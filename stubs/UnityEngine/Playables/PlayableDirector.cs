// Stand-in for UnityEngine.Playables' PlayableDirector (engine stand-in): plain; it keeps its state and raises played/paused/stopped.
using System;

namespace UnityEngine.Playables
{
    public enum PlayState
    {
        Paused,
        Playing
    }

    public class PlayableAsset : ScriptableObject
    {
        public virtual double duration => 0;
    }

    public class PlayableDirector : Behaviour
    {
        public event Action<PlayableDirector> played;
        public event Action<PlayableDirector> paused;
        public event Action<PlayableDirector> stopped;

        public PlayableAsset playableAsset { get; set; }
        public PlayState state { get; private set; }
        public double time { get; set; }
        public double initialTime { get; set; }
        public double duration => playableAsset == null ? 0 : playableAsset.duration;
        public bool playOnAwake { get; set; } = true;

        public void Play()
        {
            state = PlayState.Playing;
            played?.Invoke(this);
        }

        public void Pause()
        {
            state = PlayState.Paused;
            paused?.Invoke(this);
        }

        public void Stop()
        {
            state = PlayState.Paused;
            time = initialTime;
            stopped?.Invoke(this);
        }
    }
}
