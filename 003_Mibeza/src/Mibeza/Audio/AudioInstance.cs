/*
 * Drives one AudioSource through playing, fading, loop counting and stopping, using DOTween to
 * fade volume. Setters return the instance so calls chain after AudioController.Create. Each frame
 * Update follows the tracked transform, counts loops by seeing playback time jump backwards,
 * starts the fade-out early enough to finish with the clip on the last pass, and destroys the
 * GameObject once playback has started and then stopped.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

namespace Mibeza.Audio
{
    public class AudioInstance : MonoBehaviour
    {
        public bool destroyOnComplete = true;
        public AudioSource audioSource;
        public PositionType positionType = PositionType.None;
        public float volume;
        public Transform tracking;
        private Status state = Status.Waiting;
        private bool startedPlaying;
        private bool completed;
        private float fadeInTime;
        private float fadeOutTime;
        public int id = 0;
        /// <summary>
        /// -1 means loops are not counted against a limit.
        /// </summary>
        private int loopCount = -1;
        private int currentloopCount = 0;
        private float lastAudioSourceTime = 0;
        public Status State => state;

        public AudioInstance SetVolume(float value)
        {
            volume = value;
            // Stored as well, since Play resets the source to this volume.
            audioSource.volume = value;
            return this;
        }

        public AudioInstance SetFadeInTime(float time)
        {
            fadeInTime = time;
            return this;
        }

        public AudioInstance SetFadeOutTime(float time)
        {
            fadeOutTime = time;
            return this;
        }
        

        public void Start()
        {
            if (audioSource == null) audioSource = GetComponent<AudioSource>();
            completed = false;
        }

        public void SetLoopCount(int count)
        {
	        loopCount = count;
        }

        public enum PositionType
        {
            None,
            Fixed,
            Tracking
        }

        public enum Status
        {
            Waiting,
            Playing,
            Paused,
            Stopping,
            Stopped
        }

        public void Update()
        {
            if (tracking != null) transform.position = tracking.position;

            // startedPlaying keeps an instance that has not played yet alive; after that any stop,
            // including the end of a fade-out, destroys the object.
            if (destroyOnComplete && audioSource.isPlaying == false && startedPlaying)
                Destroy(gameObject);

            if (audioSource.isPlaying)
                startedPlaying = true;

            if (!completed && startedPlaying)
            {
                // Last pass means not looping or on the final loop: with loopCount 3 that is once
                // currentloopCount reaches 2.
                bool lastPass = !audioSource.loop || (loopCount != -1 && currentloopCount >= loopCount - 1);
                // With a 4 s clip and fadeOutTime 1, Stop starts at 3 s so the fade ends with the
                // clip.
                if ((lastPass && audioSource.time >= audioSource.clip.length - fadeOutTime) || !audioSource.isPlaying)
                {
	                completed=true; 
                	Stop(fadeOutTime);
                }
                // Playback time lower than last frame's means the clip wrapped round to a new
                // loop.
                if (audioSource.loop && audioSource.time < lastAudioSourceTime)
                {
	                currentloopCount++;
	                if (loopCount != -1 && currentloopCount >= loopCount)
	                {
		                Stop();
	                }
                }

                lastAudioSourceTime = audioSource.time;
            }
        }

        public AudioInstance SetPitch(float pitch)
        {
            audioSource.pitch = pitch;
            return this;
        }

        public AudioInstance Stop(float fadeTime = 0.0f )
        {
            SetFadeOutTime(fadeTime);
            return Stop();
        }
        
        public AudioInstance Stop()
        {
            if (fadeOutTime == 0)
            {
                if (audioSource != null)
	                audioSource.Stop();
                
                state = Status.Stopped;
            }
            else
            {
                state = Status.Stopping;
                if (audioSource != null)
                {
                    // State stays Stopping until the fade to zero completes, then the source
                    // stops.
                    audioSource.DOFade(0, fadeOutTime).OnComplete(() =>
                    {
                        audioSource.Stop();
                        state = Status.Stopped;
                    });
                }
            }
        
            // Keeps Update from starting another stop.
            completed = true;
            return  this;
        }
        

        public void OnDestroy()
        {	
            AudioController.Instance?.OnInstanceDestroyed(this);
        }

        public AudioInstance Play(float fadeTime = 0)
        {
            SetFadeInTime(fadeTime);
            return Play();
        }

        public AudioInstance PlayAfterDelay(float delayTime = 0)
        {
            // Calls Play by name after delayTime seconds, using any fade-in time already set.
            Invoke("Play", delayTime);
            
            return this;
        }

        public AudioInstance Play()
		{
            state = Status.Playing;

            if (fadeInTime > 0)
            {
	            // Starts silent and fades up to the stored volume.
	            audioSource.volume = 0;
                audioSource.DOFade(volume, fadeInTime);
            }
            else
            {
            	audioSource.volume = volume;
            }

            audioSource.Play();
            return this;
        }
		
		public IEnumerator Wait()
		{			
			yield return new WaitForSeconds(audioSource.clip.length);
		}

        /// <summary>
        /// Slightly randomises properties of the played sound, to add more authenticity to certain sounds that play
        /// over and over, such as footsteps
        /// </summary>
        /// <param name="volumeVariance">between 0.0f and 1.0f. the sound will vary in volume by this amount</param>
        /// <param name="pitchVariance">the sound wil lvary in pitch by this amount</param>
        /// <returns></returns>
        public AudioInstance Randomise(float volumeVariance, float pitchVariance)
        {
            // Volume 0.8 with variance 0.2 lands between 0.6 and 1.0, clamped to 0..1; pitch is
            // not clamped.
            audioSource.volume = Mathf.Clamp01(audioSource.volume + Random.Range(-1f, 1f) * volumeVariance);
            audioSource.pitch = audioSource.pitch + Random.Range(-1f, 1f) * pitchVariance;
            return this;
        }
    }
}
