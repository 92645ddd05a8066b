// Stand-in for UnityEngine.Playables' PlayableDirector (engine stand-in): plain; it keeps its asset and raises played.
using System;

namespace UnityEngine.Playables
{
    public class PlayableAsset : ScriptableObject
    {
        public virtual double duration => 0;
    }

    public class PlayableDirector : Behaviour
    {
        public event Action<PlayableDirector> played;

        public PlayableAsset playableAsset { get; set; }
        public double duration => playableAsset == null ? 0 : playableAsset.duration;

        public void Play()
        {
            played?.Invoke(this);
        }
    }
}
