/*
 * Loads the assigned bank into the controller on Awake and unloads it on destroy.
 */
using UnityEngine;

namespace Mibeza.Audio
{
	public class AudioBankLoader : MonoBehaviour
	{
		public AudioBank audioBank;

		void Awake()
		{
			AudioController.Instance.LoadBank(audioBank);
		}

		void OnDestroy()
		{
			if (AudioController.Instance != null)
				AudioController.Instance.UnloadBank(audioBank);
		}
	}
}
