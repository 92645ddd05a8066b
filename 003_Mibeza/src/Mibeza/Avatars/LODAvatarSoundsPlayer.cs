/*
 * Plays a named sound through AudioController onto this GameObject's AudioSource, fetched on first
 * use.
 */
using Mibeza.Audio;
using UnityEngine;

namespace Mibeza.Avatars
{
    public class LODAvatarSoundsPlayer : MonoBehaviour
    {
        private AudioSource audioSource;
        private AudioController audioController;

        public void PlaySound(string soundName)
        {
            if (audioSource == null)
                audioSource = GetComponent<AudioSource>();

            if (audioController == null)
                audioController = AudioController.Instance;

            // The ref overload is used, so the sound is not tracked by the controller's instance
            // list.
            AudioController.Instance.Play(soundName, ref audioSource);
        }
    }
}
