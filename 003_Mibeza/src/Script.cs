/*
 * Holds a performance as ordered sections of speech parts, together with start avatar directions,
 * triggers and a start camera instruction. Sections can be found by exact ID, by substring of
 * their ID, or by index. GetLocalisedVersion swaps in the script registered for a locale when
 * localised versions are enabled.
 */
using System.Collections.Generic;
using Mibeza;
using UnityEngine;
using UnityEngine.Serialization;
using Mibeza.Avatars;

/// <summary>
/// The Mibeza Script object. This is a container for multiple sections that make up the avatar performance
/// which is defined by a series of speech parts.
/// </summary>
[CreateAssetMenu(
	fileName = "Script",
	menuName = "Mibeza/Script",
	order = 1)]
public class Script : ScriptableObject
{
	[System.Serializable]
	public class LocalisedVersion
	{
		public string languageCode;
		public Script script;
	}

	public bool hasLocalisedVersion;
	public List<LocalisedVersion> localisedScripts;
	[FormerlySerializedAs("startDirection")] public AvatarDirection[] startAvatarDirection;

	public Trigger[] startTriggers;
	public CameraInstruction startCameraInstruction;

	[Tooltip("This toggle overrides the camera directions during the play of speech parts. Used to disable camera movements in observations")]
	[FormerlySerializedAs("disableCameraDirectionsOverride")]
	public bool ignoreCameraDirections;
	
	public ScriptSection[] sections;

	/// <summary>
	/// Returns the first section with an exactly equal ID. A miss logs only in play mode and
	/// returns null.
	/// </summary>
	public ScriptSection GetSectionUsingID(string id)
	{
		for (int i = 0; i < sections.Length; i++)
		{
			if (id == sections[i].ID)
			{
				return sections[i];
			}
		}

		// Only print this when playing, as it's common for playmode to have null results eg finding the observation section
		if (Application.isPlaying)
		{
			Debug.LogError("Could not find script section '" + id + "' in " + name);
		}

		return null;
	}

	/// <summary>
	/// Matches by substring, so the first section in array order wins. For example, "intro" matches
	/// a section "intro_2" listed before "intro".
	/// </summary>
	public ScriptSection GetSectionUsingPartialID(string partialID)
	{
		for (int i = 0; i < sections.Length; i++)
		{
			if (sections[i].ID.Contains(partialID))
			{
				return sections[i];
			}
		}

		if (Application.isPlaying)
		{
			Debug.LogError("Could not find script section '" + partialID + "' in " + name);
		}

		return null;
	}
	
	/// <summary>
	/// Returns -1 on a miss, so callers must check before indexing.
	/// </summary>
	public int GetSectionIndexByID(string id)
	{
		for (int i = 0; i < sections.Length; i++)
		{
			if (id == sections[i].ID)
			{
				return i;
			}
		}

		if (Application.isPlaying)
		{
			Debug.LogError("Could not find script section index '" + id + "' in " + name);
		}

		return -1;
	}

	/// <summary>
	/// The loop acts as a bounds check. A negative or too-large index returns null instead of
	/// throwing.
	/// </summary>
	public ScriptSection GetSectionByIndex(int index)
	{
		for (int i = 0; i < sections.Length; i++)
		{
			if (index == i)
			{
				return sections[i];
			}
		}

		if (Application.isPlaying)
		{
			Debug.LogError($"Could not find script section on index '{index}' in {name}");
		}

		return null;
	}

	/// <summary>
	/// The start instruction wins unless ignoreDefault is set. Otherwise it returns the first
	/// instruction of the earliest part in section 0 that has any, or null. This requires at least
	/// one section.
	/// </summary>
	public CameraInstruction GetFirstCameraInstruction(bool ignoreDefault = false)
    {
		if (startCameraInstruction.IsAssigned() && !ignoreDefault)
		{
			return startCameraInstruction;
		}

		var firstSection = sections[0];

		for (int i = 0; i < firstSection.parts.Length; i++)
        {
			if (firstSection.parts[i].cameraInstructions != null && firstSection.parts[i].cameraInstructions.Count > 0)
            {
				return firstSection.parts[i].cameraInstructions[0];
            }
        }

		return null;
    }

	/// <summary>
	/// A null script returns null, and the flag off returns the script itself. When no locale
	/// matches, the original script is returned. The chosen script's own localised versions are not
	/// followed further.
	/// </summary>
	public static Script GetLocalisedVersion(string locale, Script script)
	{
		if (!script)
		{
			return null;
		}

		if (!script.hasLocalisedVersion)
		{
			return script;
		}

		foreach (LocalisedVersion localisedScript in script.localisedScripts)
		{
			if (locale == localisedScript.languageCode)
			{
				return localisedScript.script;
			}
		}

		return script;
	}
	
	/// <summary>
	/// Flattens the part ids in section order, then part order, keeping any duplicates.
	/// </summary>
	public List<string> GetScriptPartsIDs()
	{
		List<string> scriptPartsIDs = new List<string>();
		foreach (ScriptSection scriptSection in sections)
		{
			foreach (var scriptPart in scriptSection.parts)
			{
				scriptPartsIDs.Add(scriptPart.id);
			}
		}

		return scriptPartsIDs;
	}

	public string locale = "";
}
