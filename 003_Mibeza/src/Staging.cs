/*
 * Serializable description of how to set the stage for a scene: the scene asset, characters and
 * seats, props, environment, crowd and the starting script or directions. Each characters entry is
 * either a plain name or a "name=remap" pair. Characters returns the names, and CharacterRemap
 * returns the text after '='.
 */
using System;
using System.Linq;
using Mibeza;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Mibeza.Avatars;

/// <summary>
/// In very simple terms, this class contains all of the data required to set the stage for
/// a scene within a scenario.
/// </summary>
[Serializable]
public class Staging
{
	public AssetReference Scene;
	public string[] characters;
	public string[] seats;
	public Prop[] props;
	public string userSeat = "UserSeat";
	[Tooltip("Play staging audio sound")]
	public bool playStagingSound = true;
	public string crowdLookTarget = "user";
	public EnvironmentInfo environmentInfo;
	public Mibeza.CharacterInfo[] characterInfo;

	public StartingDirectionChoice startDirectionsChoice;
	public enum StartingDirectionChoice { Script, Node };
	[SerializeField] Script startDirectionsScript;
	/// <summary>
	/// The setter stores the script as given. The getter swaps in the version for the current
	/// language when the stored script reports one.
	/// </summary>
	public Script StartDirectionsScript
	{
		set => startDirectionsScript = value;
		get
		{
			if (startDirectionsScript != null && startDirectionsScript.hasLocalisedVersion)
				return Script.GetLocalisedVersion(AppSettings.CurrentLanguageCode, startDirectionsScript);
			else
				return startDirectionsScript;
		}
	}
	public AvatarDirection[] startAvatarDirection;
	public Trigger[] startTriggers;
	public CameraInstruction startCameraInstruction;
	public bool resetUserAvatar;
	public bool fadeIn = true;
	public bool spawnCrowdAvatars;
	[Tooltip("If true, the staging will always be triggered, even if the current staging is the same as the new one")]
	public bool alwaysTriggered;

	/// <summary>
	/// Counts the raw entries; throws if characters is null.
	/// </summary>
	public int NumCharacters { get { return characters.Length; } }

	public string[] Characters
	{
		get
		{
			// Keeps only the text before the first '=', e.g. ["A=B", "C"] gives ["A", "C"].
			var list = new System.Collections.Generic.List<string>();
			foreach (var str in characters)
				list.Add(str.Split('=')[0]);
			return list.ToArray();
		}
	}

	public string CharacterRemap(int i)
	{
		// "A=B" gives "B", "C" gives "", and "A=B=D" gives "B" because only the second piece is
		// returned. An index out of range throws.
		var strs = characters[i].Split('=');
		if (strs.Length > 1)
			return strs[1];
		return "";
	}
	public Staging()
	{ }
}
