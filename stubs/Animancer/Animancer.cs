// Stand-in for the Animancer plug-in: states keep their clip, time and speed, advance with the frame loop and fire their end event; no pose is applied.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Animancer
{
    public class AnimancerState
    {
        public class EventSequence
        {
            // Called once when the state's time reaches the clip's length.
            public Action OnEnd;
        }

        internal bool m_EndFired;

        public AnimancerState(AnimationClip clip)
        {
            Clip = clip;
        }

        public AnimationClip Clip { get; }
        public float Time { get; set; }
        public float Speed { get; set; } = 1f;
        public bool IsPlaying { get; set; }
        public EventSequence Events { get; private set; } = new EventSequence();

        internal void Restart()
        {
            Time = 0f;
            IsPlaying = true;
            m_EndFired = false;
            Events = new EventSequence();
        }

        internal void Advance(float deltaTime)
        {
            if (!IsPlaying)
            {
                return;
            }
            Time += deltaTime * Speed;
            float length = Clip != null ? Clip.length : 0f;
            // OnEnd fires only once per Restart in this stub. Animancer instead keeps invoking a
            // state's end event on every frame after its end time has passed.
            if (!m_EndFired && Time >= length)
            {
                m_EndFired = true;
                Events.OnEnd?.Invoke();
            }
        }
    }

    public class AnimancerLayer
    {
        public float Speed { get; set; } = 1f;
        public AnimancerState CurrentState { get; internal set; }
    }

    public class AnimancerLayerList : IEnumerable<AnimancerLayer>
    {
        private readonly List<AnimancerLayer> layers = new List<AnimancerLayer> { new AnimancerLayer() };

        public AnimancerLayer this[int index]
        {
            get
            {
                while (layers.Count <= index)
                {
                    layers.Add(new AnimancerLayer());
                }
                return layers[index];
            }
        }

        public IEnumerator<AnimancerLayer> GetEnumerator()
        {
            return layers.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class AnimancerStateDictionary
    {
        private readonly AnimancerLayerList layers;
        internal readonly Dictionary<AnimationClip, AnimancerState> states = new Dictionary<AnimationClip, AnimancerState>();

        internal AnimancerStateDictionary(AnimancerLayerList layers)
        {
            this.layers = layers;
        }

        // The base layer's current state.
        public AnimancerState Current => layers[0].CurrentState;
    }

    public class AnimancerComponent : MonoBehaviour
    {
        public AnimancerComponent()
        {
            States = new AnimancerStateDictionary(Layers);
        }

        public AnimancerLayerList Layers { get; } = new AnimancerLayerList();
        public AnimancerStateDictionary States { get; }

        // Plays the clip on the base layer from its start (the fade is not blended); its events are cleared.
        public AnimancerState Play(AnimationClip clip, float fadeDuration)
        {
            if (!States.states.TryGetValue(clip, out AnimancerState state))
            {
                state = new AnimancerState(clip);
                States.states[clip] = state;
            }
            AnimancerLayer layer = Layers[0];
            if (layer.CurrentState != null && layer.CurrentState != state)
            {
                layer.CurrentState.IsPlaying = false;
            }
            state.Restart();
            layer.CurrentState = state;
            return state;
        }

        public bool IsPlayingClip(AnimationClip clip)
        {
            foreach (AnimancerLayer layer in Layers)
            {
                if (layer.CurrentState != null && layer.CurrentState.IsPlaying && layer.CurrentState.Clip == clip)
                {
                    return true;
                }
            }
            return false;
        }

        public void Stop()
        {
            foreach (AnimancerLayer layer in Layers)
            {
                if (layer.CurrentState != null)
                {
                    layer.CurrentState.IsPlaying = false;
                    layer.CurrentState.Time = 0f;
                }
            }
        }

        void Update()
        {
            foreach (AnimancerLayer layer in Layers)
            {
                // Time moves on, but no pose is sampled or applied to the object here. With
                // Animancer, a playing state also drives the animated object.
                layer.CurrentState?.Advance(UnityEngine.Time.deltaTime * layer.Speed);
            }
        }
    }
}
