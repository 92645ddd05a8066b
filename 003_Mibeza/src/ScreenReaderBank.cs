/*
 * Holds screen reader text per locale as ID and text entries. It also holds settings and builds a
 * download link for a zipped audio package.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "ScreenReaderBank",
	menuName = "Mibeza/Bank/ScreenReaderBank",
	order = 1)]
public class ScreenReaderBank : ScriptableObject
{
	[System.Serializable]
	public class AudioData
	{
		public string ID;
		[SerializeField]
		public string text;
	}

	[System.Serializable]
	public class AudioBank
	{
		public string locale;
		/// <summary>
		/// One entry per spoken item, found by ID.
		/// </summary>
		public List<AudioData> audioDatas = new List<AudioData>();
	}

	public string zipOutputPath;
	[HeaderAttribute("Settings")]
	[SerializeField] List<string> tabsToExclude = new List<string>();
	[HeaderAttribute("Bank")]
	public List<AudioBank> banks = new List<AudioBank>();
	
	public const string SCREEN_READER_AUDIO_VOICE = "Neural2-A";
	
	private const string FOLDER_PREFIX = "Screen_Reader_Audio";
	private const string ZIP_FILE_PREFIX = ".zip";
	private const string AUDIO_FILE_PREFIX = ".wav";
	private const string DOWNLOAD_FOLDER_PATH = "https://downloads.example/builds/accessibility/ScreenReader/";

	[HeaderAttribute("Download information")]
	[ReadOnly] public string fileName = "";
	/// <summary>
	/// Joins the folder constant, fileName and ".zip". For example, a fileName of "pack" produces a
	/// link ending in "pack.zip".
	/// </summary>
	public string DownloadLink => DOWNLOAD_FOLDER_PATH + fileName + ZIP_FILE_PREFIX;
	[SerializeField] private bool skipAudioCreation;
}
