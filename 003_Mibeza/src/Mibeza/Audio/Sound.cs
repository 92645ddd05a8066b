/*
 * Serializable sound entry: name used for lookup, clip, looping, volume and mixer group.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace Mibeza.Audio
{
	[Serializable]
	public class Sound
	{
		public string name = "";
		public AudioClip clip;
		public bool loop = false;
		[Range(0, 1)] public float volume = 1;

		public Mixer.Group mixerGroup = Mixer.Group.UI;
	}
}
