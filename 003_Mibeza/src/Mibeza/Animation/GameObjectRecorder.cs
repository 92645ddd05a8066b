using System.Collections.Generic;
using UnityEngine;

namespace Mibeza.Animation
{
    /// <summary>
    /// Records the local pose of its GameObject (and, with includeChildren, of every child) each
    /// frame between StartRecording and StopRecording. The keys are kept as curves by transform
    /// path (see GameObjectRecorderHelper) and property, e.g. "Arm/Hand" and "localPosition.x";
    /// StopRecording makes Clip, as long as the recording.
    /// </summary>
    public class GameObjectRecorder : MonoBehaviour
    {
        public bool includeChildren;

        public bool isRecording { get; private set; }
        public AnimationClip Clip { get; private set; }

        private readonly Dictionary<string, AnimationCurve> curves = new Dictionary<string, AnimationCurve>();
        private float startTime;

        public void StartRecording()
        {
            curves.Clear();
            Clip = null;
            startTime = Time.time;
            isRecording = true;
            RecordFrame();
        }

        public void StopRecording()
        {
            if (!isRecording)
                return;

            RecordFrame();
            isRecording = false;
            Clip = new AnimationClip { name = gameObject.name, length = Time.time - startTime };
        }

        private void LateUpdate()
        {
            if (isRecording)
                RecordFrame();
        }

        private void RecordFrame()
        {
            float time = Time.time - startTime;
            var recorded = includeChildren ? GetComponentsInChildren<Transform>(true) : new[] { transform };
            foreach (var target in recorded)
            {
                string path = GameObjectRecorderHelper.GetTransformPathName(transform, target);
                Vector3 position = target.localPosition;
                Quaternion rotation = target.localRotation;
                AddKey(path, "localPosition.x", time, position.x);
                AddKey(path, "localPosition.y", time, position.y);
                AddKey(path, "localPosition.z", time, position.z);
                AddKey(path, "localRotation.x", time, rotation.x);
                AddKey(path, "localRotation.y", time, rotation.y);
                AddKey(path, "localRotation.z", time, rotation.z);
                AddKey(path, "localRotation.w", time, rotation.w);
            }
        }

        private void AddKey(string path, string property, float time, float value)
        {
            string key = path + ":" + property;
            if (!curves.TryGetValue(key, out var curve))
            {
                curve = new AnimationCurve();
                curves[key] = curve;
            }
            curve.AddKey(time, value);
        }
    }
}
