/*
 * Serializable manifest entry for a content unit: its addressable scenario, type, images, locales,
 * cast, flags and download progress. Progress is tracked in three non-serialized fractions, one
 * each for the scenario, scenes and avatars, and DownloadPercentage averages them. isDownloaded
 * and isDownloading compare that average exactly against 0 and 1, so each fraction is on a 0 to 1
 * scale.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mibeza;
using Mibeza.Avatars;
using Mibeza.Content;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Serialization;

[Serializable]
public class UnitInfo
{
	public AssetReference scenarioAddressable;
	[NonSerialized]
	public Scenario scenario; // Can be replaced with local reference for legacy from staging
	public string ID;
	public UnitType type;
	public Sprite previewImage;
	[Tooltip("Optional partnerLogo to display on menu")]
	public Sprite partnerLogo;
	public bool captionsAvailable;
	public LLMUsage llmUsage;
	[Tooltip("If true, the user can choose to restart the unit if they completed it 100%. Restart will create a new session for the unit.")]
	public bool canRestartUnit;
	public bool isOnboardingUnit;

	public int duration;

	public bool usesDynamicStaging;

	[FormerlySerializedAs("seriesId")]
	public string[] seriesID = null;
	
	public string[] tags;

	[Tooltip("Avatars that are the cast in all languages. Used to load DLC packages."), ReadOnly]
	public string[] castAvatars;

	public string[] supportedLocales;

	[NonSerialized]
	public float scenarioDownloadPercentage;
	[NonSerialized]
	public float sceneDownloadPercentage;
	[NonSerialized]
	public float avatarDownloadPercentage;

	/// <summary>
	/// Plain mean of the three parts, e.g. 1, 0.5 and 0 give 0.5.
	/// </summary>
	public float DownloadPercentage { get { return (scenarioDownloadPercentage + sceneDownloadPercentage + avatarDownloadPercentage) / 3f; } }

	/// <summary>
	/// True only when no progress has been recorded yet while the downloaded flag is set.
	/// </summary>
	public bool updateAvailable { get { return DownloadPercentage == 0f && downloaded; } }
	
	[Tooltip("Enable the debug feature of supplying feedback to Shortcut")]
	public bool feedbackAvailable;

	[Tooltip("By default we use the generic onboarding unit before launching the unit itself, however you can override it with a bespoke one if you prefer"), HideInInspector]
	public string overrideDefaultOnboardingWith = "";

	public string GetDisplayName()
	{
		// Looks up the localised key "manifest/<ID>/name".
		return Localisation.GetText("manifest/" + ID +  "/name", true);
	}
	
	/// <summary>
	/// Null or whitespace names are rejected. Otherwise the whole avatar bank is scanned, and any
	/// entry with that ID and canBeUser set gives true.
	/// </summary>
	public bool IsAvatarAvailable(string avatarName)
	{
		if (avatarName.IsNullOrWhitespace())
			return false;
		
		foreach (var info in Mibeza.Utility.Singleton<AvatarManager>.Instance.avatarBank.avatarInfos)
		{
			if (info.ID == avatarName)
			{
				if (info.canBeUser)
				{
					return true;
				}
			}
		}

		return false;
	}
	
	/// <summary>
	/// Exact, case-sensitive match; throws if supportedLocales is null.
	/// </summary>
	public bool HasLanguage(string languageCode)
	{
		foreach (var language in supportedLocales)
		{
			if (language == languageCode)
				return true;
		}
		return false;
	}


	[Tooltip("Scenes to pre-download"), HideInInspector]
	public List<AssetReference> scenes = new List<AssetReference>();

	[HideInInspector]
	public bool downloaded;
	
	public bool isDownloaded()
	{
		return DownloadPercentage == 1f;
	}

	public bool isDownloading()
	{
		// Compares exactly, e.g. 0.5 counts as downloading while exactly 0 or 1 does not.
		return DownloadPercentage != 0f && DownloadPercentage != 1f;
	}
	
	[Tooltip("Shortcut Epic ID to where the feedback goes")]
	public string epicID = "3382";
	
	/// <summary>
	/// Resets only the progress fractions; the downloaded flag keeps its value.
	/// </summary>
	public void ResetDownloadStatus()
	{
		scenarioDownloadPercentage = 0f;
		sceneDownloadPercentage = 0f;
		avatarDownloadPercentage = 0f;
	}
}
