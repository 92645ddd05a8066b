using Mibeza;
using Mibeza.Utility;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using Mibeza.Content;

/// <summary>
/// This class is used to define the scenarios catalogue, as well as the shared on-boarding experience that is decided from this 
/// </summary>
[CreateAssetMenu(
	fileName = "ScenarioManifest",
	menuName = "Mibeza/Scenario Manifest",
	order = 1)]
public class ScenarioManifest : ScriptableObject
{
	public enum FilterMode
	{
		Inclusive,
		Exclusive
	}

	public static readonly string demosFilter = "demos";

	[FormerlySerializedAs("defaultOnboardingModule")]
	public string ID;

	public string defaultOnboardingUnit = "onboarding";

	[Header("Contents")]
	[FormerlySerializedAs("modules")]
	public UnitInfo[] units;

	/// <summary>
	/// Returns the first unit with this ID. A null result is logged as a warning unless
	/// allowNullResult is set.
	/// </summary>
	public UnitInfo GetUnitInfoWithID(string unitID, bool allowNullResult = false)
	{
		foreach (UnitInfo unit in units)
		{
			if (unit.ID == unitID)
			{
				return unit;
			}
		}

		if (!allowNullResult)
		{
			Debug.LogWarning("There was no unit in the manifest with ID: " + unitID);
		}

		return null;
	}

	/// <summary>
	/// This method gets the on-boarding UnitInfo for the given scenario ID
	/// </summary>
	public UnitInfo GetOnboardingUnitFor(string moduleID)
	{
		// Array.Find returns null when moduleID is unknown, so this falls back to the default.
		string overrideOnboardingUnit =
			System.Array.Find(units, x => x.ID == moduleID)?.overrideDefaultOnboardingWith;
		string onboardingUnitID = string.IsNullOrEmpty(overrideOnboardingUnit) ? defaultOnboardingUnit : overrideOnboardingUnit;
		return GetUnitInfoWithID(onboardingUnitID);
	}

	/// <summary>
	/// Get a subset of UnitInfos (AKA "modules" or "exercises") for a specific scenario ID from the passed modules.
	/// </summary>
	public static List<UnitInfo> GetUnitInfosForSeries(IEnumerable<UnitInfo> units, string seriesID, FilterMode filterMode)
	{
		List<UnitInfo> unitInfos = new List<UnitInfo>();
		foreach (UnitInfo unitInfo in units)
		{
            // Inclusive adds a unit that lists the series anywhere. Exclusive adds a unit as soon
            // as any series differs, so a unit listing ["a","b"] is still kept when excluding "a";
            // only units whose series all equal seriesID are dropped.
            for (int i = 0; i < unitInfo.seriesID.Length; i++)
            {
                if (unitInfo.seriesID[i] == seriesID && filterMode == FilterMode.Inclusive)
                {
                    unitInfos.Add(unitInfo);
                    break;
                }

                if (unitInfo.seriesID[i] != seriesID && filterMode == FilterMode.Exclusive)
                {
                    unitInfos.Add(unitInfo);
                    break;
                }
            }
		}
		return unitInfos;
	}
	
	/// <summary>
	/// Get a subset of UnitInfos (AKA "modules" or "exercises") for a specific scenario ID from the passed modules.
	/// </summary>
	public static List<UnitInfo> GetUnitInfosForIDs(List<UnitInfo> units, string[] ids)
	{
		// This means we have launch parameters, so we return all passed units.
		if (IntentLaunchManager.Instance.HasLaunchParameters)
			return units;
		
		List<UnitInfo> unitInfos = new List<UnitInfo>();
		foreach (UnitInfo unitInfo in units)
		{
			foreach (string id in ids)
			{
				// "*" in ids matches every unit. Each unit is added at most once, in the order of
				// units.
				if (unitInfo.ID == id || id == "*")
				{
					unitInfos.Add(unitInfo);
					break;
				}
			}
		}
		return unitInfos;
	}
	
	/// <summary>
	/// Never returns null; an unknown id yields a fresh default UnitInfo, so callers can't detect a
	/// miss by a null check.
	/// </summary>
	public static UnitInfo GetUnitInfoByID(List<UnitInfo> units, string id)
	{
		UnitInfo unitInfo = new UnitInfo();
		foreach (UnitInfo unit in units)
		{
			if (unit.ID == id)
			{
				unitInfo = unit;
				break;
			}
		}
		return unitInfo;
	}

	public static List<UnitInfo> GetUnitInfosByType(List<UnitInfo> units, UnitType unitType, bool checkLocked = false)
	{
		// Lock state is only consulted when checkLocked is true.
		List<UnitInfo> sortedUnitInfos = units.Where(unit => unit.type == unitType && (checkLocked == false || UserProfileManager.Instance.IsUnitLocked(unit.ID) == false)).ToList();

		// The AI setting defaults to off, so units needing the LLM are hidden unless the config
		// explicitly enables it.
		if (ConfigManager.GetBool("privacy/AIEnabled", false) == false)
		{
			// Remove llm required UnitInfos from the list
			sortedUnitInfos = sortedUnitInfos.Where(unit => unit.llmUsage != LLMUsage.Required).ToList();
		}

		return sortedUnitInfos;
	}
	
	public static List<UnitInfo> GetUnitInfosByKeyword(List<UnitInfo> units, string keyword)
	{
		List<UnitInfo> unitInfos = new List<UnitInfo>();
		foreach (UnitInfo unit in units)
		{
			// Exact, case-sensitive tag match.
			if (unit.tags.Contains(keyword))
			{
				unitInfos.Add(unit);
			}
		}
		return unitInfos;
	}
	
	/// <summary>
	/// Keeps first-seen order across all units, each series ID once.
	/// </summary>
	public static List<string> GetUniqueSeriesIDsInUnitInfoList(List<UnitInfo> modules)
	{
		List<string> scenarioIDs = new List<string>();
		foreach (UnitInfo module in modules)
		{
            for (int i = 0; i < module.seriesID.Length; i++)
            {
                if (!scenarioIDs.Contains(module.seriesID[i]))
                {
                    scenarioIDs.Add(module.seriesID[i]);
                }
            }
		}
		return scenarioIDs;
	}

	/// <summary>
	/// Filters the UnitInfo list by the passed tags.
	/// </summary>
	public static List<UnitInfo> FilterUnitInfosByTags(List<UnitInfo> unitInfos, List<string> tags)
	{
		List<UnitInfo> filteredUnitInfos = new List<UnitInfo>();
		// Tags are empty or tags are null
		if (tags == null || tags.Count == 0) return unitInfos;
		foreach (UnitInfo unitInfo in unitInfos)
		{
			// Check if any of the unit info tags are in the passed tags.
			if (unitInfo.tags.Any(s => tags.Contains(s)))
			{
				filteredUnitInfos.Add(unitInfo);
			}
		}

		return filteredUnitInfos;
	}
}
