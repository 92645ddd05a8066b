using System;
using System.Diagnostics;
using Mibeza.Utility;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Audio;
using Debug = UnityEngine.Debug;

namespace Mibeza.Audio
{
	[Serializable]
	public class Mixer
	{
		public AudioMixer audioMixer;
		public AudioMixerGroup environmentGroup;
		public AudioMixerGroup Master;
		public AudioMixerGroup ambienceGroup;
		public AudioMixerGroup largeReverbGroup;
		public AudioMixerGroup smallReverbGroup;
		public AudioMixerGroup uiGroup;
		public AudioMixerGroup voicesGroup;

		public AudioMixer AudioMixer => audioMixer;

		/// <summary>
		/// Method get from https://forum.unity.com/threads/adjusting-mixer-volumes-by-script-lerp-from-a-to-b-linearly.681263/
		/// Converts a linear value(0 > 1) to a decibel value...for the mixer
		/// </summary>
		/// <param name="linear"></param>
		/// <returns></returns>
		private float DBFromLinear(float linear)
		{
			// Linear map, so 0.5 gives -40 dB, not a perceptual half.
			return Mathf.Lerp(-80.0f, 0.0f, linear);
		}

		/// <summary>
		/// Takes decibel value and converts to a linear value...for the Slider UI
		/// Got from https://forum.unity.com/threads/adjusting-mixer-volumes-by-script-lerp-from-a-to-b-linearly.681263/
		/// </summary>
		/// <param name="db"></param>
		/// <returns></returns>
		private float LinearFromDB(float db)
		{
			return (Mathf.InverseLerp(-80.0f, 0.0f, db));
		}

		/// <summary>
		/// Converts given value from 0 -> 100 to a decibel level
		/// </summary>
		/// <param name="linear">value between 0 -> 100</param>
		/// <returns>value between -80 -> 0</returns>
		private float CalculateDBFromLinear(float linear)
		{
			//ensure the value is < 100 and > 0
			linear = Mathf.Clamp(linear, 0, 100);
			//map that to a 0 > 1 range
			float linear01 = linear / 100;
			
			//if it's 0, return the lowest value
			if (linear01 == 0)
				return -80f;
			else
				//other wise convert to decibels through some black magic
				return 20.0f * Mathf.Log10(linear01);
		}

		/// <summary>
		/// converts a decibel level to a value between 0 and 100
		/// </summary>
		/// <param name="db">range should be 80 -> 0</param>
		/// <returns>value between 0 -> 100</returns>
		private float CalculateLinearFromDB(float db)
		{
			// Inverse of the above: -6 dB gives about 50.
			return Mathf.Pow(10.0f, db / 20.0f) * 100;
		}

		/// <summary>
		/// returns the audio mixer group for the given mixer group enum
		/// </summary>
		/// <param name="group">the mixer group to return</param>
		/// <returns>The audiomixer group that corresponds to the given parameter</returns>
		public AudioMixerGroup GetAudioMixerGroup(Group group)
		{
			// Any group other than Environmental or Voices uses the UI group.
			switch (group)
			{
				case Group.Environmental:
					return environmentGroup;
				case Group.Voices:
					return voicesGroup;
				default:
					return uiGroup;
			}
		}

		public void Fade(Group group, float targetValue, float time)
		{
			// Uses the mixer group's name as the exposed parameter name, so the two must match.
			audioMixer.DOSetFloat(GetAudioMixerGroup(group).name, DBFromLinear(targetValue), time);
		}

		/// <summary>
		/// Sets the internal volume of the given audio mixer group to the dB level equivilent of the given value
		/// </summary>
		/// <param name="group">which audio mixer group to set the vool of</param>
		/// <param name="volume">range 0 -> 100</param>
		public void SetVolume(Group group, float volume)
		{
			try
			{
				//the mixer group supposedly has a name the same as the group provided, which cannot be assumed
				string name = GetAudioMixerGroup(group).name;
				
				//conver the range of 0->100 (provided by the arbitrary value from GetConfigVolumeForGroup) to dB
				float calculatedDBFromLinear = CalculateDBFromLinear(volume);

				bool setVolumeSuccess;
				//base case - if it's environmental audio, set all the subsequent groups volume
				if (name == "Environmental")
				{
					setVolumeSuccess = audioMixer.SetFloat("Environmental", calculatedDBFromLinear) &&
					                   audioMixer.SetFloat("Ambience", calculatedDBFromLinear) &&
					                   audioMixer.SetFloat("Large_Reverb", calculatedDBFromLinear) &&
					                   audioMixer.SetFloat("Small_Reverb", calculatedDBFromLinear);
				}
				else
				{
					//set the volume of the mixer to the given value
					setVolumeSuccess = audioMixer.SetFloat(name, calculatedDBFromLinear);
				}

				if (!setVolumeSuccess)
				{
					UnityEngine.Debug.LogError(string.Format("volume setting failed for group: {0}", group));

					StackTrace stackTrace = new StackTrace(1, true);
					ErrorHandlingManager.Instance.HandleError("EA001", stackTrace.ToString(), null, true);
				}
			}
			catch (Exception e)
			{
				ErrorHandlingManager.Instance.HandleError("EA002", e.StackTrace, null, true);
			}
		}

		/// <summary>
		/// Returns the arbitrarily stored volume level for the given audio mixer group from the config manager
		/// </summary>
		/// <param name="group">the groups config to return</param>
		/// <returns>value between 0 and 100</returns>
		public float GetConfigVolumeForGroup(Group group)
		{
			switch (group)
			{
				case Group.Environmental:
					return ConfigManager.GetNumber("EnvironmentVolume", 100);
				case Group.Voices:
					return ConfigManager.GetNumber("VoicesVolume", 100);
				case Group.UI:
					return ConfigManager.GetNumber("SFXVolume", 100);
			}

			// Only reached for values outside the enum.
			return 1;
		}

		public void SetConfigVolumeForGroup(Group group, float volume)
		{
			switch (group)
			{
				case Group.Environmental:
					ConfigManager.SetNumber("EnvironmentVolume", volume, ConfigManager.Layer.Persistent, true);
					break;
				case Group.Voices:
					ConfigManager.SetNumber("VoicesVolume", volume, ConfigManager.Layer.Persistent, true);
					break;
				case Group.UI:
					ConfigManager.SetNumber("SFXVolume", volume, ConfigManager.Layer.Persistent, true);
					break;
				default:
					// Unknown groups skip the save.
					return;
			}

			ConfigManager.SavePersistent();
		}

		public enum Group
		{
			Environmental,
			Voices,
			UI
		}
	}
}
