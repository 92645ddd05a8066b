// Stand-in for UnityEngine's Animator and animation assets (engine stand-in): parameters and the last played state are kept by name hash, nothing animates; a trigger plays the animation events that the host gives it (stand-in only: AddEvent).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorCullingMode
    {
        AlwaysAnimate = 0,
        CullUpdateTransforms = 1
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
        readonly Dictionary<int, int> layerStates = new Dictionary<int, int>();
        List<(int trigger, float seconds, string function)> events = new List<(int, float, string)>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }
        public bool keepAnimatorStateOnDisable { get; set; }

        // FNV-1a over the name's characters: a fixed id per name, the same in every run.
        public static int StringToHash(string name)
        {
            unchecked
            {
                uint h = 2166136261;
                foreach (char c in name) h = (h ^ c) * 16777619;
                return (int)h;
            }
        }

        T Get<T>(int id) => parameters.TryGetValue(id, out object v) && v is T t ? t : default;

        public void SetFloat(string name, float value) => parameters[StringToHash(name)] = value;
        public void SetBool(string name, bool value) => parameters[StringToHash(name)] = value;
        public void SetBool(int id, bool value) => parameters[id] = value;
        public bool GetBool(string name) => Get<bool>(StringToHash(name));
        public void SetInteger(string name, int value) => parameters[StringToHash(name)] = value;

        // Stand-in only: an animation event of the clip that a trigger plays: that many seconds (of unscaled time) after the trigger, the function of that name runs on the components of this GameObject.
        public void AddEvent(string trigger, float seconds, string function)
        {
            events.Add((StringToHash(trigger), seconds, function));
        }

        // A trigger stays set until reset (no state machine consumes it); it plays its animation events.
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));

        public void SetTrigger(int id)
        {
            parameters[id] = true;
            foreach (var e in events)
            {
                if (e.trigger == id)
                {
                    Schedule(Time.unscaledTime + e.seconds, e.function);
                }
            }
        }

        void Schedule(float at, string function)
        {
            EngineLoop.Post(() =>
            {
                if (this == null || Time.unscaledTime < at)
                {
                    if (this != null)
                    {
                        Schedule(at, function);
                    }
                    return;
                }
                foreach (MonoBehaviour behaviour in GetComponents<MonoBehaviour>())
                {
                    behaviour.GetType().GetMethod(function, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, System.Type.EmptyTypes, null)?.Invoke(behaviour, null);
                }
            });
        }
        public void ResetTrigger(string name) => parameters[StringToHash(name)] = false;
        public void ResetTrigger(int id) => parameters[id] = false;

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => Play(StringToHash(stateName), layer, normalizedTime);

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            layerStates[layer < 0 ? 0 : layer] = stateNameHash;
        }

        // No controller data: layers are unknown.
        public int GetLayerIndex(string layerName) => -1;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo(layerStates.TryGetValue(layerIndex, out int hash) ? hash : 0);
        }
    }

    public struct AnimatorStateInfo
    {
        readonly int hash;

        internal AnimatorStateInfo(int hash)
        {
            this.hash = hash;
        }

        public bool IsName(string name) => hash != 0 && Animator.StringToHash(name) == hash;
    }

    public class Motion : Object
    {
    }

    public class AnimationClip : Motion
    {
        public float length { get; set; }
        public bool isLooping { get; set; }
    }

    public class RuntimeAnimatorController : Object
    {
        public virtual AnimationClip[] animationClips => new AnimationClip[0];
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        readonly Dictionary<AnimationClip, AnimationClip> overrides = new Dictionary<AnimationClip, AnimationClip>();

        public AnimatorOverrideController()
        {
        }

        public AnimatorOverrideController(RuntimeAnimatorController controller)
        {
            runtimeAnimatorController = controller;
        }

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public override AnimationClip[] animationClips => runtimeAnimatorController != null ? runtimeAnimatorController.animationClips : new AnimationClip[0];

        public void ApplyOverrides(IList<KeyValuePair<AnimationClip, AnimationClip>> overrides)
        {
            foreach (KeyValuePair<AnimationClip, AnimationClip> pair in overrides)
            {
                if (pair.Key != null) this.overrides[pair.Key] = pair.Value;
            }
        }
    }
}

// The program imports this namespace without using a type from it; this is one of its types, so the import resolves.
namespace UnityEngine.Animations
{
    public enum Axis
    {
        None = 0
    }
}
