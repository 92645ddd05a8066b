// Stand-in for UnityEngine's AnimationCurve, Keyframe, WrapMode, Gradient and LayerMask (engine stand-in): real evaluation.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode
    {
        Loop = 2,
        PingPong = 4,
        Default = 0
    }

    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
            inTangent = 0f;
            outTangent = 0f;
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        readonly List<Keyframe> keyList = new List<Keyframe>();

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public WrapMode preWrapMode { get; set; }
        public WrapMode postWrapMode { get; set; }

        public Keyframe[] keys
        {
            get => keyList.ToArray();
            set
            {
                keyList.Clear();
                if (value != null) keyList.AddRange(value);
                keyList.Sort((a, b) => a.time.CompareTo(b.time));
            }
        }

        public int AddKey(Keyframe key)
        {
            int i = 0;
            while (i < keyList.Count && keyList[i].time < key.time) i++;
            if (i < keyList.Count && keyList[i].time == key.time) return -1;
            keyList.Insert(i, key);
            return i;
        }

        public int AddKey(float time, float value) => AddKey(new Keyframe(time, value));

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            // Equal start and end times still give two keys here, unlike Unity, which then builds
            // a curve from the start key alone.
            return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
        }

        // Cubic Hermite between keys; outside the keys the wrap modes apply (Loop, PingPong, else clamp).
        public float Evaluate(float time)
        {
            int n = keyList.Count;
            if (n == 0) return 0f;
            if (n == 1) return keyList[0].value;
            float start = keyList[0].time, end = keyList[n - 1].time, span = end - start;
            WrapMode mode = time < start ? preWrapMode : time > end ? postWrapMode : WrapMode.Default;
            if (span > 0f && mode == WrapMode.Loop) time = start + Mathf.Repeat(time - start, span);
            else if (span > 0f && mode == WrapMode.PingPong) time = start + Mathf.PingPong(time - start, span);
            if (time <= start) return keyList[0].value;
            if (time >= end) return keyList[n - 1].value;
            int i = 1;
            while (keyList[i].time < time) i++;
            Keyframe k0 = keyList[i - 1], k1 = keyList[i];
            float dt = k1.time - k0.time;
            if (dt <= 0f) return k1.value;
            float t = (time - k0.time) / dt, t2 = t * t, t3 = t2 * t;
            float m0 = k0.outTangent * dt, m1 = k1.inTangent * dt;
            if (float.IsInfinity(m0) || float.IsInfinity(m1)) return k0.value;
            return (2f * t3 - 3f * t2 + 1f) * k0.value + (t3 - 2f * t2 + t) * m0 + (-2f * t3 + 3f * t2) * k1.value + (t3 - t2) * m1;
        }
    }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    // Blends linearly between keys; with no keys it is white.
    [Serializable]
    public class Gradient
    {
        public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public Color Evaluate(float time)
        {
            Color c = Color.white;
            int n = colorKeys == null ? 0 : colorKeys.Length;
            if (n > 0)
            {
                c = colorKeys[n - 1].color;
                if (time <= colorKeys[0].time) c = colorKeys[0].color;
                else
                {
                    for (int i = 1; i < n; i++)
                    {
                        if (time > colorKeys[i].time) continue;
                        GradientColorKey a = colorKeys[i - 1], b = colorKeys[i];
                        c = Color.Lerp(a.color, b.color, b.time > a.time ? (time - a.time) / (b.time - a.time) : 1f);
                        break;
                    }
                }
            }
            float alpha = 1f;
            n = alphaKeys == null ? 0 : alphaKeys.Length;
            if (n > 0)
            {
                alpha = alphaKeys[n - 1].alpha;
                if (time <= alphaKeys[0].time) alpha = alphaKeys[0].alpha;
                else
                {
                    for (int i = 1; i < n; i++)
                    {
                        if (time > alphaKeys[i].time) continue;
                        GradientAlphaKey a = alphaKeys[i - 1], b = alphaKeys[i];
                        alpha = Mathf.Lerp(a.alpha, b.alpha, b.time > a.time ? (time - a.time) / (b.time - a.time) : 1f);
                        break;
                    }
                }
            }
            c.a = alpha;
            return c;
        }
    }

    // Layers 0-31 by name: Unity's built-in ones, then each new name takes the next free slot.
    [Serializable]
    public struct LayerMask
    {
        static readonly List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

        public int value;

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            int i = names.IndexOf(layerName);
            if (i >= 0) return i;
            if (names.Count >= 32) return -1;
            // An unknown name is added as a new layer here, unlike Unity, which returns -1 for any
            // name not set in the project's layer settings.
            names.Add(layerName);
            return names.Count - 1;
        }
    }
}
