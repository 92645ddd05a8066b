/*
 * Drives a volume visualiser and an FFT visualiser from string commands and fires a matching
 * animator trigger for each. Calibration stats are stored in the current session under a key built
 * from analyticsID. The first stop after an uncalibrated recording saves them, and start restores
 * them and marks the slide calibrated once stored stats exist. clear forces recalibration. The
 * usual order is start or startCalibrate, then stop; stop does nothing unless a recording is
 * active.
 */
using UnityEngine;
using Mibeza.Utility;

using TMPro;
using UnityScale.Rect;

namespace Mibeza
{
	public class Slide_VolumeVisualiserCombo : ScriptTarget
	{
		public AudioVisualiserUI volumeVisualiserUI;
		public AudioFFTVisualiserUI fftVisualiserUI;
		private Animator animator;
		private bool recording;

        public string scriptTargetID;
        
        public bool showHistoryOnStop = true;
        
        public string analyticsID = "volume";

        private const string ProsodyStatsKeyRoot = "prosody_";


		/// <summary>
		/// Set false by clear and never set back here, so after a clear, start no longer reads
		/// stored stats.
		/// </summary>
		private bool restoreStats = true;

		private static readonly int SpeakAnimationStateID = Animator.StringToHash("speak");
		private static readonly int ListenAnimationStateID = Animator.StringToHash("listen");
		private static readonly int RevealAnimationStateID = Animator.StringToHash("reveal");

		public const string CommandStop = "stop";
		public const string CommandStart = "start";
		public const string CommandStartCalibrate = "startCalibrate";
		public const string CommandClear = "clear";
		public const string CommandListen = "listen";
		private bool calibrated;

		private void Start()
		{
			animator = GetComponent<Animator>();
		}

		public override string GetName()
		{
			// Falls back to the GameObject name when no id is set.
			if (!string.IsNullOrEmpty(scriptTargetID))
			{
				return scriptTargetID;
			}
			return gameObject.name;
		}

		public override void SetCommand(string command)
		{
			switch (command)
			{
				case CommandStartCalibrate:
				{
					volumeVisualiserUI.Clear();
					volumeVisualiserUI.Listen(true);
					fftVisualiserUI.StartListening();
					recording = true;
					animator?.SetTrigger(SpeakAnimationStateID);
					break;
				}
				case CommandStart:
				{
					recording = true;
					if(restoreStats)
					{
						RestoreStatsFromSession();
						// Calibrated can only turn on here. It stays true if already set, even
						// when the session holds no stats.
						calibrated |= !string.IsNullOrEmpty(ScenarioManager.Instance.currentSession?.GetState(SessionStateKey));
					}
					// Listen gets true only while still uncalibrated, the same value
					// startCalibrate passes.
					volumeVisualiserUI.Listen(!calibrated);
					fftVisualiserUI.StartListening();
					animator?.SetTrigger(SpeakAnimationStateID);
					break;
				}
				case CommandStop:
					if (recording)
					{
						recording = false;
						volumeVisualiserUI.Stop();
						if(showHistoryOnStop)
							volumeVisualiserUI.ShowHistory();
						fftVisualiserUI.StopListening();
						animator?.SetTrigger(RevealAnimationStateID);
						if (!calibrated)
						{
							calibrated = true;
							// Saving happens only on the first stop after calibrated was false, so
							// later stops keep the stored stats until clear resets the flag.
							SaveStatsFromSession();
						}
					}

					break;
				case CommandClear:
				{
					volumeVisualiserUI.Clear();
					restoreStats = false;
					calibrated = false;
					animator?.SetTrigger(ListenAnimationStateID);
					break;
				}
				case CommandListen:
				{
					recording = false;
					animator?.SetTrigger(ListenAnimationStateID);
					break;
				}
			}
		}

		/// <summary>
		/// With the default analyticsID, the key is "prosody_volume".
		/// </summary>
		private string SessionStateKey => ProsodyStatsKeyRoot + analyticsID;
		private void RestoreStatsFromSession()
		{
			var stateJson = ScenarioManager.Instance.currentSession?.GetState(SessionStateKey);
			if (string.IsNullOrEmpty(stateJson))
			{
				return;
			}

			var stats = JsonUtility.FromJson<AudioVisualiserUI.Stats>(stateJson);
			volumeVisualiserUI.UpdateGuidesAndRangeFromStats(stats);
		}
		private void SaveStatsFromSession()
		{
			var stateJson = JsonUtility.ToJson(volumeVisualiserUI.stats);
			ScenarioManager.Instance.currentSession?.SetState(SessionStateKey, stateJson);
		}

    }
}
