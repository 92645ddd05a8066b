using System.Collections.Generic;
using System.Linq;
using Mibeza;
using Mibeza.LLM;
using UnityEngine;
using Mibeza.Utility;
using UnityEngine.Serialization;
using XNode;

[CreateAssetMenu(
	fileName = "ScenarioData",
	menuName = "Mibeza/Scenario",
	order = 1)]
public class Scenario : ScriptableObject
{
	public enum UserClothingType
	{
		Casual,
		Medical
	}

	public enum CheckpointMenuType
    {
		Column,
		Grid,
		Modular,
		HorizontalGrid
    }

	[System.Serializable]
	public class CharacterStareIntenstity
	{
		[Tooltip("Character name")]
		public string character;

		[Tooltip("How much of the time the character makes eye contact, 0 = never, 0.5 = normal 1 = always"), Range(0f, 1f)]
		public float stareIntensity;
	}

	[System.Serializable]
	public class LockedSettings
	{
		public string lockedCheckpoint;

		public string[] unlockCheckpointWhenPassed;
	}

	/// <summary>
	/// This class represents the different cast menus available in a given Scenario
	/// </summary>
	[System.Serializable]
	public class CastGroup
	{
		/// <summary>
		/// The language code represented by this CastGroup
		/// </summary>
		public string languageCode;

		/// <summary>
		/// The cast in this CastGroup
		/// </summary>
		public CastMember[] cast;
	}

	/// <summary>
	/// ID of scenario used - this is used for progress tracking, analytics and as a unique ID in the app!
	/// </summary>
	[Tooltip(
		"ID of scenario used - this is used for progress tracking, analytics and as a unique ID in the app!")]
	public string ID;

	public ScriptableObject localisation;

	/// <summary>
	/// The array that defines cast menus for this scenario
	/// </summary>
	public CastGroup[] castGroups;

	public bool overrideAllCharactersStareIntensity;
	
	/// <summary>
	/// How much the cast avatars make eye contact, 0 = never, 0.5 = normal 1 = always
	/// </summary>
	[Range(0f, 1f), Tooltip("How much of the time the cast avatars make eye contact, 0 = never, 0.5 = normal 1 = always")]
	public float stareIntensity;
	
	/// <summary>
	/// TO make amendments on a per character basis
	/// </summary>
	[Tooltip("Override the eye contact for a specific avatar?")]
	public bool overrideCharacterStareIntensity;

	public List<CharacterStareIntenstity> charactersStareIntensity;
	
	/// <summary>
	/// The BSNodeGraph for this scenario
	/// </summary>
	public BSNodeGraph graph;

	/// <summary>
	/// Holds asset banks that are selected by paths in the script parts eg screens
	/// </summary>
	[Tooltip("Items that can be displayed on screens etc")]
	public DisplayAssets displayAssets;

	public UserClothingType userClothingType;

	public CheckpointMenuType checkpointMenuType;

	public bool unlockedCheckpoints;
	
	public bool highlightCurrentCheckpoint;

	public LockedSettings[] lockedSettings;
	
	public ScreenReaderBank screenReaderBank;

	public SlideBank slideBank;

	public string defaultSlideTemplate;

	// We're disabling this for the moment until required in modules. At the moment, it's making all of our modules require journals.
	[FormerlySerializedAs("usePDA")] public bool journalAvailable;

	public JournalBank journalBank;

	public CameraDirectionBank cameraDirectionBank;

	public bool llmAvailable;

	public LLMRequestsData llmRequestsData;
	
	/// <summary>
	/// This allows you to set state for the session from within the scenario object. This is used for example to branch inside scenario nodes
	/// </summary>
	[Tooltip("This allows you to set state for the session from within the scenario object. This is used for example to branch inside scenario nodes")]
	public SerializableKeyValuePair[] initSessionState;

	string checkpoint;
	
	/// <summary>
	/// Version number used by the asset management/extended asset content system
	/// </summary>
	[Tooltip("Increase this version number when changes have been made to this module")]
	[Header("Addressable Version")]
	public string version;

	/// <summary>
	/// Falls back to the first group when the language has no match; throws if castGroups is empty.
	/// </summary>
	public CastGroup GetCastGroupForLanguage(string languageCode)
	{
		foreach (CastGroup cg in castGroups)
		{
			if (cg.languageCode == languageCode)
			{
				return cg;
			}
		}

		Debug.LogWarning("No cast group found for language code: " + languageCode + " - returning default");
		return castGroups[0];
	}

	public bool HasCheckpoints(bool ignoreNonMenuCheckpoints)
	{
		if(ignoreNonMenuCheckpoints)
		{
			// Needs more than one menu checkpoint, so a single menu checkpoint returns false,
			// while the non-menu branch is true for any checkpoint at all.
			return graph.nodes.Where(x => x as CheckpointNode != null && ((CheckpointNode)x).appearsOnMenu).Count() > 1;
		}
		else
		{
			return graph.nodes.Any(node => node as CheckpointNode != null);
		}
	}

	public List<CheckpointNode> GetOrderedCheckpointNodes(bool includeNotOnMenu = false)
	{
		List<CheckpointNode> orderedCheckpointNodes = new List<CheckpointNode>();

		foreach (Node node in graph.nodes)
		{
			var checkpoint = node as CheckpointNode;
			if (includeNotOnMenu)
			{
				// With includeNotOnMenu, checkpoints flagged for progression also count even when
				// hidden from the menu.
				if (checkpoint != null && (checkpoint.appearsOnMenu || checkpoint.appearsOnProgressionEvenIfNotOnMenu))
				{
					orderedCheckpointNodes.Add(checkpoint);
				}
			}
			else
			{
				if (checkpoint != null && checkpoint.appearsOnMenu)
				{
					orderedCheckpointNodes.Add(checkpoint);
				}
			}
		}

		// Sorting by length first keeps numeric-looking IDs in numeric order: "2" comes before
		// "10", which a plain string sort would reverse.
		return orderedCheckpointNodes.OrderBy(checkpointNode => checkpointNode.orderID.Length).ThenBy(checkpointNode => checkpointNode.orderID).ToList();
	}

	/// <summary>
	/// This method will get the next checkpoint in the ordered list of checkpoints. It will loop back to the start if it reaches the end of the list, 
	/// and skip checkpoints that are not available to the user.
	/// </summary>
	public string GetNextCheckpointInOrderedList(string currentCheckpointID)
	{
		// Uses menu checkpoints only, so a current ID that is not on the menu is reported as
		// missing.
		var orderedCheckpoints = GetOrderedCheckpointNodes();

		int currentIndex = orderedCheckpoints.FindIndex(checkpoint => checkpoint.id == currentCheckpointID);
		if (currentIndex == -1)
		{
			Debug.LogError("The provided checkpoint ID is not in the list.");
			return null;
		}

		// Starting at 1 and stopping before Count visits every other checkpoint once, wrapping
		// around; with current index 3 of 5 it tries 4, 0, 1, 2 and never returns the current one.
		for (int i = 1; i < orderedCheckpoints.Count; i++)
		{
			int nextIndex = (currentIndex + i) % orderedCheckpoints.Count;
			bool isAvailable = UserProfileManager.Instance.IsCheckpointAvailableToUser(ID, orderedCheckpoints[nextIndex].id);
			
			if (isAvailable)
			{
				return orderedCheckpoints[nextIndex].id;
			}
		}
		
		Debug.LogWarning("No available checkpoint found.");
		return null;
	}

	/// <summary>
	/// Returns the first flagged checkpoint in graph order, or null.
	/// </summary>
	public CheckpointNode GetSpecialStartButton()
	{
		foreach (Node node in graph.nodes)
		{
			if (node as CheckpointNode != null && (node as CheckpointNode).specialStartButton)
			{
				return node as CheckpointNode;
			}
		}

		return null;
	}

	/// <summary>
	/// Returns the first flagged checkpoint in graph order, or null.
	/// </summary>
	public CheckpointNode GetFinishButton()
	{
		foreach (Node node in graph.nodes)
		{
			if (node as CheckpointNode != null && (node as CheckpointNode).specialFinishCheckpoint)
			{
				return node as CheckpointNode;
			}
		}

		return null;
	}
	
	/// <summary>
	/// Finds the avatar bank ID of the character with the given name.
	/// </summary>
	public string GetAvatarBankIDViaCharacterName(string name)
	{
		// Case-insensitive name match within the current language only; unlike
		// GetCastGroupForLanguage there is no fallback group, so an unmatched language gives null.
		return castGroups.Where(castGroup =>
				castGroup.languageCode == AppSettings.CurrentLanguageCode)
			.SelectMany(castGroup => castGroup.cast)
			.FirstOrDefault(member => member.character.ToLower() == name.ToLower())?.bankID;
	}
}
