/*
 * Plays sounds by name hash: each request looks the hash up in the loaded bank, then the general
 * bank, builds a child GameObject with an AudioInstance, configures its AudioSource from the Sound
 * and starts it. The Play overloads wrap matching Create overloads, which differ in placement: 2D,
 * a fixed point, following a transform, or a caller's existing AudioSource. Instances built by
 * CreateBase stay in a list until they report their destruction, which lets callers ask whether an
 * id is playing. The static Instance points at the most recently enabled controller.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Mibeza.Utility;

namespace Mibeza.Audio
{
    public class AudioController : MonoBehaviour
    {
        private static AudioController _instance;

        public AudioBank generalAudioBank;
        public AudioBank audioBank;
        public ScreenReaderBank appScreenReaderBank;

        public bool throwErrors;

        public Mixer mixer;


        private List<AudioInstance> audioInstances = new List<AudioInstance>();


        public static AudioController Instance => _instance;

        private void Awake()
        {
            if (_instance == null) 
                _instance = this;
        }

        public void OnEnable()
        {
            // Each enable takes over Instance, so with two controllers the one enabled last wins.
            if (_instance != this) 
                _instance = this;
        }

        public void OnDisable()
        {
            // Clears Instance only while it still points here, leaving a newer controller in
            // place.
            if (_instance == this)
                _instance = null;
        }
        
        /// <summary>
        /// The same hash AudioBank.Index uses, so ids from names match bank keys.
        /// </summary>
        public static int NameToHash(string name)
        {
            return Animator.StringToHash(name);
        }
        
        public enum Key
        {
            A, Bb, B, C, Db, D, Eb, E, F, Gb, G, Ab
        }

        public static float ScaleToPitch(Key source, Key dest)
        {
            // Raises the ratio to the number of enum steps between keys: A to C is 3 steps,
            // 1.05946^3 ≈ 1.189; a negative difference lowers the pitch.
            return Mathf.Pow(1.05946f, (int)dest - (int)source);
        }

        public static float ScaleToPitchRelative(int semitones)
        {
            return Mathf.Pow(1.05946f, semitones);
        }

        public void LoadBank(AudioBank newAudioBank)
        {
            audioBank = newAudioBank;
        }

        public void UnloadBank(AudioBank audioBank = null)
        {
            // A bank other than the loaded one is ignored, so a loader destroyed after another
            // bank was loaded leaves that bank in place; null clears whatever is loaded.
            if (audioBank == null || this.audioBank == audioBank)
                this.audioBank = null;
        }
        
        public AudioInstance PlayUI(string name)
		{
			return Play(NameToHash(name), fadeTime:0.0f);
		}

        public AudioInstance Play(string name, Vector3 pos)
        {
            return Play(NameToHash(name), pos, fadeTime: 0);
        }

		public AudioInstance Play(string name, Transform tracking)
		{
			return Play(NameToHash(name), tracking);
		}

		public AudioInstance Play(string name, ref AudioSource audioSource)
		{
			return Play(NameToHash(name), ref audioSource);
		}

        public AudioInstance Play(int soundID, float fadeTime = 0)
        {
	        AudioInstance instance = Create(soundID);
	        if (instance)
		        instance.Play(fadeTime);
	        return instance;
        }

        public AudioInstance Play(int soundID, Vector3 pos, float fadeTime = 0)
        {
            AudioInstance instance = Create(soundID, pos);
            if (instance)
                instance.Play(fadeTime);
            return instance;
        }

        public AudioInstance Play(int soundID, Transform transform, float fadeTime = 0)
        {
	        AudioInstance instance = Create(soundID, transform);
			if (instance)
		        instance.Play(fadeTime);
	        return instance;
        }

        public AudioInstance Play(int soundID, ref AudioSource audioSource, float fadeTime = 0)
        {
	        AudioInstance instance = Create(soundID, ref audioSource);
	        if (instance)
		        instance.Play(fadeTime);
	        return instance;
        }

		public AudioInstance Create(int soundID)
		{
			AudioInstance instance = CreateBase(soundID);
			if (instance)
			{
				// A spatialBlend of 0 makes the source fully 2D whatever CreateBase chose.
				instance.audioSource.spatialBlend = 0;
				instance.positionType = AudioInstance.PositionType.None;
			}
			
			return instance;
		}
		
		public AudioInstance Create(int soundID, ref AudioSource audioSource)
		{
			// These instances are not added to audioInstances and keep id 0, so GetInstanceFor and
			// IsPlayingSound do not find them.
			AudioInstance instance = CreateBaseWithAudioSource(soundID, ref audioSource);
			if (instance)
				instance.positionType = AudioInstance.PositionType.None;
			
			return instance;
		}

		public AudioInstance Create(int soundID, Vector3 pos)
        {
            AudioInstance instance = CreateBase(soundID);
            if (instance)
            {
                instance.audioSource.transform.position = pos;
                instance.positionType = AudioInstance.PositionType.Fixed;
            }
            return instance;
        }

        public AudioInstance Create(int soundID, Transform track)
        {
            AudioInstance instance = CreateBase(soundID, track);
            if (instance)
            {
                // Placed at the target now, so the frame before AudioInstance.Update starts
                // following does not play from the controller's position.
                instance.audioSource.transform.position = track.position;
                instance.positionType = AudioInstance.PositionType.Tracking;
            }
            return instance;
        }

        private Sound GetSound(int soundID)
        {
            // Tries the loaded bank before generalAudioBank; the random index 0 to 9998, wrapped
            // by GetSoundID, picks among same-named sounds, and null means neither bank has the
            // id.
            Sound sound = null;
            
            //see if the sound is in the local bank
            if (audioBank != null && audioBank.Contains(soundID))
                sound = audioBank.sounds[audioBank.GetSoundID(soundID, UnityEngine.Random.Range(0, 9999))];

            //if we didn't find the sound above, see if the general bank can offer what we want
            if (sound == null && generalAudioBank != null && generalAudioBank.Contains(soundID))
                sound = generalAudioBank.sounds[generalAudioBank.GetSoundID(soundID, UnityEngine.Random.Range(0, 9999))];
            
            return sound;
        }

        public bool IsPlayingSound(int soundID)
        {
	        return (GetInstanceFor(soundID) != null);
        }

        public void OnInstanceDestroyed(AudioInstance instance)
        {
	        // Called from AudioInstance.OnDestroy, keeping the list to live instances.
	        audioInstances.Remove(instance);
        }

        public AudioInstance GetInstanceFor(int soundID)
        {
	        // Linear scan returning the first instance with the id, so with several copies playing
	        // only the oldest is returned.
	        for (int i = 0; i < audioInstances.Count; ++i)
		        if (audioInstances[i].id == soundID)
			        return audioInstances[i];
	        return null;
        }
        
        //produce an audioinstance based on the parameters, instantiate a gameobject to house components, do wiring ups etc
  		private AudioInstance CreateBaseWithAudioSource(int soundID, ref AudioSource audioSource)
		{
			var sound = GetSound(soundID);
			if (sound == null)
			{
				if (throwErrors)
					Debug.LogError("Cannot find soundID = " + soundID);
				return null;
			}
			
			var go = new GameObject("Audio_" + soundID + "_" + sound.clip.name);
			AudioInstance instance = go.AddComponent<AudioInstance>();
			go.transform.parent = transform;
			
			instance.volume = sound.volume;
			
			// The caller's AudioSource receives clip, volume, loop and mixer group; the new
			// GameObject gets no AudioSource of its own.
			InitAudioSourceWithSound(ref audioSource, sound);
			instance.audioSource = audioSource;
			return instance;
		}
        private AudioInstance CreateBase(int soundID, Transform tracking = null)
        {
	        Sound sound = GetSound(soundID);
            if (sound == null)
            {
	            if (throwErrors)
		            Debug.LogError("Cannot find soundID = " + soundID);
                return null;
            }
            
            var go = new GameObject("Audio_" + soundID + "_" + sound.clip.name);
            AudioInstance instance = go.AddComponent<AudioInstance>();
            // Only instances built here are registered, with id set to the requested soundID.
            audioInstances.Add(instance);
            instance.id = soundID;
            instance.tracking = tracking;
            go.transform.parent = transform;
            
            AudioSource audioSource = go.AddComponent<AudioSource>();
	        instance.volume = sound.volume;
            InitAudioSourceWithSound(ref audioSource, sound);
            instance.audioSource = audioSource;
            // Spatialized only when following a transform with AudioSpatialization.Enabled;
            // otherwise spatialBlend 0 keeps it 2D, which also covers Create with a fixed
            // position.
            var spatialize = tracking && AudioSpatialization.Enabled;
            instance.audioSource.spatialize = spatialize;
            instance.audioSource.spatialBlend = spatialize ? 1 : 0;
            // Overrides the group InitAudioSourceWithSound set from sound.mixerGroup: tracked
            // sounds go to Environmental, all others to UI.
            instance.audioSource.outputAudioMixerGroup = mixer.GetAudioMixerGroup(tracking != null ? Mixer.Group.Environmental :  Mixer.Group.UI);
           
            return instance;
        }
		
		/// <summary>
		/// Populates the given audio source from a sound object
		/// </summary>
		/// <param name="audioSource">the auio source to wire up or change</param>
		/// <param name="sound">the sound object to initialise the given audio source soundID with</param>
		private void InitAudioSourceWithSound(ref AudioSource audioSource, Sound sound)
		{
			//configure the audio source properties
			audioSource.clip = sound.clip;
			audioSource.volume = sound.volume;
			audioSource.loop = sound.loop;
			audioSource.outputAudioMixerGroup = mixer.GetAudioMixerGroup(sound.mixerGroup);
		}
    }
}
