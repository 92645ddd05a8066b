using Mibeza.Utility;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Serialization;

namespace Mibeza.Audio
{
    /// <summary>
    /// This class is used to play looping ambient audio, something like wind. It needs an audio clip and an
    /// audio mixer group
    /// </summary>
    public class AudioField : MonoBehaviour
    {
        [SerializeField] private bool playOnAwake = true;
        [SerializeField] private float volume = 1.0f;
        /// <summary>
        /// When set, the field stays silent outside VR.
        /// </summary>
        [SerializeField] private bool VROnly = true;
        [SerializeField] private AudioClip audioClip;
        [SerializeField] private AudioClip audioClipAbisonic;
        [SerializeField] private AudioMixerGroup mixerGroup;

        private AudioSource audioSource;

        // Start is called before the first frame update
        void Start()
        {
            if(playOnAwake)
                Play();
        }

        private void Play()
        {
            if (!AppSettings.Features.VR && VROnly)
                return;
            
            // Adds a new source on each call, so repeated Play calls stack sources.
            audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.clip = audioClip;
            audioSource.outputAudioMixerGroup = mixerGroup;
            audioSource.spatialize = false;
            audioSource.loop = true;
            audioSource.volume = volume;
            audioSource.Play();
        }
    }
}
