/*
 * Declares serializable data types for Google Cloud Speech-to-Text requests and responses. A
 * request pairs a RecognitionConfig with the audio content, and a response lists results, each
 * with alternative transcripts. Every array and nested object starts as an empty instance, so a
 * newly built request or response has no null members until one is replaced.
 */
using UnityEngine;

namespace Zenvevan.GoogleSpeechToTextAPI {
	using UnityEngine;
	using UnityEngine.Networking;
	using Newtonsoft.Json;
	using System;
	using PitchDetector;
	[System.Serializable]
	public class RecognitionRequest {
		public RecognitionConfig config = new RecognitionConfig();
		public RecognitionAudio audio = new RecognitionAudio();
	}
	
	[System.Serializable]
	public class RecognitionAudio {
		/// <summary>
		/// Holds the audio bytes as a base64 string.
		/// </summary>
		public string content = string.Empty;
	}
	
	[System.Serializable]
	public class SpeechContext {
		/// <summary>
		/// Phrases to bias recognition toward.
		/// </summary>
		public string[] phrases = new string[0];
	}
	
	[System.Serializable]
	public class RecognitionConfig {
		/// <summary>
		/// encoding and sampleRateHertz must describe the audio actually placed in
		/// RecognitionAudio.content.
		/// </summary>
		public string encoding;
		public int sampleRateHertz;
		public string languageCode;
		public int maxAlternatives;
		public bool profanityFilter;
		/// <summary>
		/// When true, each alternative's words list carries a start and end time for every word.
		/// </summary>
		public bool enableWordTimeOffsets;
		public SpeechContext[] speechContexts = new SpeechContext[0];
	}
	
	[System.Serializable]
	public class SpeechRecognitionResult {
		public SpeechRecognitionAlternative[] alternatives = new SpeechRecognitionAlternative[0];
	}
	
	[System.Serializable]
	public class SpeechRecognitionAlternative {
		public string transcript;
		public double confidence;
		public WordInfo[] words;
	}
	
	[System.Serializable]
	public class WordInfo {
		/// <summary>
		/// Times stay as the strings the API sends, such as a seconds value with an "s" suffix.
		/// </summary>
		public string startTime;
		public string endTime;
		public string word;
	}
	
	[System.Serializable]
	public class RecognitionResponse {
		public SpeechRecognitionResult[] results = new SpeechRecognitionResult[0];
	}
}
