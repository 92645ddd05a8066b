/*
 * Fades the attached AudioSource to silence while the microphone reports recording and back
 * afterwards, listening only while the component is enabled.
 */
using UnityEngine;
using DG.Tweening;
using Mibeza.Utility;

namespace Mibeza
{
    [RequireComponent(typeof(AudioSource))]
    public class SilenceDuringRecording : MonoBehaviour
    {
        private float initVolume;
        private AudioSource audioSource;
        private void Start()
        {
            audioSource = GetComponent<AudioSource>();
            initVolume = audioSource.volume;
        }

        private void OnEnable()
        {
            Singleton<BSMicrophone>.Instance.OnRecordingStateChange += RecordingStateChange;
        }
        private void OnDisable()
        {
            Singleton<BSMicrophone>.Instance.OnRecordingStateChange -= RecordingStateChange;
        }

        private void RecordingStateChange(bool state)
        {
            // Each change starts a one-second DOTween fade whose restore target is the volume
            // captured in Start.
            audioSource.DOFade(state == true ? 0f : initVolume, 1f);
        }
    }
}
