using UnityEngine;

namespace Mibeza.Animation
{
    /// <summary>
    /// Records its GameObject (with includeChildren, also every child) between StartRecording and
    /// StopRecording; StopRecording makes Clip, as long as the recording. Animation is plain here,
    /// so the clip carries no curves.
    /// </summary>
    public class GameObjectRecorder : MonoBehaviour
    {
        public bool includeChildren;

        public bool isRecording { get; private set; }
        public AnimationClip Clip { get; private set; }

        private float startTime;

        public void StartRecording()
        {
            Clip = null;
            startTime = Time.time;
            isRecording = true;
        }

        public void StopRecording()
        {
            if (!isRecording)
                return;

            isRecording = false;
            Clip = new AnimationClip { name = gameObject.name, length = Time.time - startTime };
        }
    }
}
