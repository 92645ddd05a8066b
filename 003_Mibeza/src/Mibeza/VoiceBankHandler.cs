/*
 * Builds a voice catalogue from four sheets of a Google spreadsheet and caches it encrypted in
 * SecurePlayerPrefs as JSON. DownloadLatestVoiceBank calls DownloadVoiceBank, which has
 * DownloadSheetData fill row lists sheet by sheet. BuildVoiceBank then joins profile rows to
 * provider rows by voiceKey, and provider rows to Azure config rows by configKey. The result is
 * saved before it is returned, and LoadVoiceBankFromPersistent reads that saved copy back.
 * GetLatestMetaVersion is separate: it reads an integer version from Unity Remote Config.
 */
using Newtonsoft.Json;
using Proyecto26;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.RemoteConfig;
using UnityEngine;

namespace Mibeza
{
	public static class VoiceBankHandler
	{
		/// <summary>
		/// Keys and sheet tab names are the same here, and DownloadSheetData looks up each tab
		/// through these keys.
		/// </summary>
		private static readonly Dictionary<string, string> sheetNames = new Dictionary<string, string>
		{
			{ "Meta", "Meta" },
			{ "VoiceProfiles", "VoiceProfiles" },
			{ "VoiceProviders", "VoiceProviders" },
			{ "AzureVoiceConfigs", "AzureVoiceConfigs" }
		};

		private const string spreadsheetId = "YOUR_SPREADSHEET_ID";
		private const FileType fileType = FileType.spreadsheet;
		private const string bankRemoteConfigKey = "voiceProfileBankVersion";

		public static async Task<VoiceProfileBank> DownloadLatestVoiceBank()
		{
			return await DownloadVoiceBank();
		}

		public static void SaveVoiceBankToPersistent(VoiceProfileBank voiceBank)
		{
			// Save and Load initialise with identical arguments, and the "voiceBank" entry written
			// here is the one Load reads.
			SecurePlayerPrefs.Initialize("YOUR_ENCRYPTION_KEY", "YOUR_ENCRYPTION_SALT");
			string json = JsonConvert.SerializeObject(voiceBank, GetJsonSerializerSettings());
			SecurePlayerPrefs.SetString("voiceBank", json);
			SecurePlayerPrefs.Save();
		}

		public static VoiceProfileBank LoadVoiceBankFromPersistent()
		{
			SecurePlayerPrefs.Initialize("YOUR_ENCRYPTION_KEY", "YOUR_ENCRYPTION_SALT");
			// An empty default means nothing has been cached yet, and the caller then gets null.
			string json = SecurePlayerPrefs.GetString("voiceBank", "");
			if (string.IsNullOrEmpty(json))
			{
				return null;
			}

			return JsonConvert.DeserializeObject<VoiceProfileBank>(json, GetJsonSerializerSettings());
		}

		private static async Task<VoiceProfileBank> DownloadVoiceBank()
		{
			var voiceBank = new VoiceProfileBank();
			var voiceProfiles = new List<VoiceProfileData>();
			var voiceProviders = new List<VoiceProviderData>();
			var azureVoiceConfigs = new List<AzureVoiceConfigData>();

			// The lists and the bank's schema are filled by callbacks inside DownloadSheetData. On
			// any failure, null is returned and nothing is built or saved.
			if (!await DownloadSheetData(voiceBank, voiceProfiles, voiceProviders, azureVoiceConfigs))
			{
				Debug.LogError("Failed to download voice bank data from Google Sheets");
				return null;
			}

			BuildVoiceBank(voiceBank, voiceProfiles, voiceProviders, azureVoiceConfigs);
			// Saving before returning makes a later LoadVoiceBankFromPersistent return this
			// download.
			SaveVoiceBankToPersistent(voiceBank);
			return voiceBank;
		}

		/// <summary>
		/// Sheets are fetched one after another in a fixed order. The first failure returns false
		/// and later sheets are never requested. Success callbacks write into the passed-in bank
		/// and lists, so those act as outputs.
		/// </summary>
		private static async Task<bool> DownloadSheetData(
			VoiceProfileBank voiceBank,
			List<VoiceProfileData> voiceProfiles,
			List<VoiceProviderData> voiceProviders,
			List<AzureVoiceConfigData> azureVoiceConfigs)
		{
			// Download Meta sheet
			if (!await GoogleSheetsDownloader.DownloadAndDeserialize<GoogleSheetSchema>(
				fileType,
				spreadsheetId,
				sheetNames["Meta"],
				(List<GoogleSheetSchema> data) =>
				{
					// Only the last row of the Meta sheet is kept as the schema.
					voiceBank.schema = data[data.Count - 1];
					Debug.Log(data);
				},
				(string error) => Debug.LogError(error)))
			{
				Debug.LogError("Failed to download Meta sheet data");
				return false;
			}

			// Download VoiceProfiles sheet
			if (!await GoogleSheetsDownloader.DownloadAndDeserialize<VoiceProfileData>(
				fileType,
				spreadsheetId,
				sheetNames["VoiceProfiles"],
				(List<VoiceProfileData> data) =>
				{
					// Clear followed by AddRange replaces any earlier contents of the list rather
					// than appending to them.
					voiceProfiles.Clear();
					voiceProfiles.AddRange(data);
					Debug.Log(data);
				},
				(string error) => Debug.LogError(error)))
			{
				Debug.LogError("Failed to download VoiceProfiles sheet data");
				return false;
			}

			// Download VoiceProviders sheet
			if (!await GoogleSheetsDownloader.DownloadAndDeserialize<VoiceProviderData>(
				fileType,
				spreadsheetId,
				sheetNames["VoiceProviders"],
				(List<VoiceProviderData> data) =>
				{
					voiceProviders.Clear();
					voiceProviders.AddRange(data);
					Debug.Log(data);
				},
				(string error) => Debug.LogError(error)))
			{
				Debug.LogError("Failed to download VoiceProviders sheet data");
				return false;
			}

			// Download AzureVoiceConfigs sheet
			if (!await GoogleSheetsDownloader.DownloadAndDeserialize<AzureVoiceConfigData>(
				fileType,
				spreadsheetId,
				sheetNames["AzureVoiceConfigs"],
				(List<AzureVoiceConfigData> data) =>
				{
					azureVoiceConfigs.Clear();
					azureVoiceConfigs.AddRange(data);
					Debug.Log(data);
				},
				(string error) => Debug.LogError(error)))
			{
				Debug.LogError("Failed to download AzureVoiceConfigs sheet data");
				return false;
			}

			return true;
		}

		private static void BuildVoiceBank(
			VoiceProfileBank voiceBank,
			List<VoiceProfileData> voiceProfiles,
			List<VoiceProviderData> voiceProviders,
			List<AzureVoiceConfigData> azureVoiceConfigs)
		{
			// Each profile row becomes one VoiceProfile. A profile whose voiceKey matches no
			// provider row gets an empty providers array.
			voiceBank.voices = voiceProfiles.Select(profile => new VoiceProfile
			{
				voiceKey = profile.voiceKey,
				ageRange = profile.ageRange,
				gender = profile.gender,
				description = profile.description,
				providers = CreateVoiceProviders(profile.voiceKey, voiceProviders, azureVoiceConfigs)
			}).ToList();
		}

		private static VoiceProvider[] CreateVoiceProviders(
			string voiceKey,
			List<VoiceProviderData> voiceProviders,
			List<AzureVoiceConfigData> azureVoiceConfigs)
		{
			// The voiceKey match uses ==, so it is exact and case-sensitive, unlike
			// VoiceProfileBank.GetVoiceProfile.
			return voiceProviders
				.Where(vp => vp.voiceKey == voiceKey)
				.Select(vp => new VoiceProvider
				{
					languages = vp.language.Split(',').Select(l => l.Trim()).ToArray(),
					providerId = vp.providerId,
					emotions = vp.emotions.Split(',').Select(e => e.Trim()).ToArray(),
					config = vp.providerId == TTSProvider.Azure
						? CreateAzureConfig(vp.configKey, azureVoiceConfigs)
						: null
				})
				.ToArray();
		}

		private static AzureVoiceProviderConfig CreateAzureConfig(string configKey, List<AzureVoiceConfigData> azureConfigs)
		{
			// The first row with a matching configKey is used and later duplicates are ignored.
			// With no match, the provider's config stays null.
			var azureConfig = azureConfigs.FirstOrDefault(ac => ac.configKey == configKey);
			if (azureConfig == null) return null;

			return new AzureVoiceProviderConfig
			{
				configKey = configKey,
				name = azureConfig.name
			};
		}

		/// <summary>
		/// With TypeNameHandling.Auto, a $type marker is written when a value's runtime type
		/// differs from its declared type. An AzureVoiceProviderConfig stored in a
		/// VoiceProviderConfig field therefore comes back as the Azure type. Save and Load must
		/// both use these settings.
		/// </summary>
		public static JsonSerializerSettings GetJsonSerializerSettings()
		{
			return new JsonSerializerSettings
			{
				TypeNameHandling = TypeNameHandling.Auto
			};
		}

		/// <summary>
		/// Empty attribute structs passed to FetchConfigsAsync, so no user or app attributes are
		/// sent.
		/// </summary>
		public struct userAttributes
		{
		}
	
		public struct appAttributes
		{
		}

		public static async Task<int> GetLatestMetaVersion()
		{
			return await GetMetaVersionInternal();
		}

		/// <summary>
		/// Unity Services must be initialised and signed in before fetching remote config. Sign-in
		/// is anonymous and is skipped when a session already exists. A missing key yields 0.
		/// </summary>
		private static async Task<int> GetMetaVersionInternal()
		{
			await UnityServices.InitializeAsync();
            
			if (!AuthenticationService.Instance.IsSignedIn)
				await AuthenticationService.Instance.SignInAnonymouslyAsync();
            
			await RemoteConfigService.Instance.FetchConfigsAsync(new userAttributes(), new appAttributes());
			return RemoteConfigService.Instance.appConfig.GetInt(bankRemoteConfigKey, 0);
		}

		/// <summary>
		/// Row shapes for the deserialised sheets, used only inside this class and copied into the
		/// public voice types by BuildVoiceBank.
		/// </summary>
		private class VoiceProfileData
		{
			public string voiceKey;
			public AgeGroup ageRange;
			public Gender gender;
			public string description;
		}

		private class VoiceProviderData
		{
			public string voiceKey;
			public TTSProvider providerId;
			public string language;
			public string emotions;
			public string configKey;
		}

		private class AzureVoiceConfigData
		{
			public string configKey;
			public string name;
		}
	}
}
