/*
 * Serializable data for one spoken part of a script: the speaker, transcript, timed captions,
 * avatar animations, camera instructions, triggers and audio. Audio is held in two forms,
 * per-language clips in scriptAudio and per-parameter lists of clips in parameteredAudio, and
 * audioType names which kind the part uses.
 */
using System;
using System.Collections.Generic;
using Mibeza;
using Sirenix.OdinInspector;
using UnityEngine;
using Audio = Mibeza.Audio;
using Mibeza.Avatars;

[Serializable]
public class SpeechPart
{
	public string id;
	public string character;

	[TextArea(5, 20)]
	public string transcript;
	
	public float overlapTime;

	public List<Caption> captions;

	public List<AvatarDirection> animations;

	public List<CameraInstruction> cameraInstructions;

	public List<Trigger> triggers;

	public AudioTypes audioType;
	public enum AudioTypes
	{
		Reference,
		/// <summary>
		/// Kept but marked Obsolete: Unity stores enums by number, so removing it would shift
		/// Parameter's stored value.
		/// </summary>
		[Obsolete] Resource,
		Parameter
	}

	public List<ScriptAudio> scriptAudio;
	
	public List<ParameteredScriptAudio> parameteredAudio;

	[Serializable]
	public class Caption
	{
		[TextArea(5, 20)]
		public string part;
		public float timeCode;
		public bool alwaysShow;

		/// <summary>
		/// timeCode defaults to 0 and alwaysShow stays false.
		/// </summary>
		public Caption(string part, float timing = 0)
		{
			this.part = part;
			this.timeCode = timing;
		}
	}

	[Serializable]
	public class ScriptAudio
	{
		public string languageCode;
		public AudioClip clip;

		public bool hasAlternativeMixerGroup;

		/// <summary>
		/// Only meaningful together with hasAlternativeMixerGroup; defaults to the Voices group.
		/// </summary>
		public Audio.Mixer.Group alternativeMixerGroup = Audio.Mixer.Group.Voices;
	}

	[Serializable]
	public class ParameteredScriptAudio
	{
		public string param;
		public List<ScriptAudio> referencedAudio;
	}
}
