/*
 * Maps sound names to indices in the sounds array, hashing each name with
 * AudioController.NameToHash, and returns one entry per name by wrapping a caller's index over all
 * entries sharing that name. The lookup table is built by the first call that needs it, so later
 * edits to sounds are not seen until Index runs again.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Mibeza.Audio
{
	[CreateAssetMenu(fileName = "audiobank", menuName = "Audio/AudioBank")]
	public class AudioBank : ScriptableObject
	{
		public Sound[] sounds;
		/// <summary>
		/// Name hash to every index in sounds carrying that name, in array order.
		/// </summary>
		private Dictionary<int, List<int>> soundDictionary;

		public bool Contains(int id)
		{
			if (soundDictionary == null)
				Index();

			return soundDictionary.ContainsKey(id);
		}

		public void Index()
		{
			soundDictionary = new Dictionary<int, List<int>>();
			for (int i = 0; i < sounds.Length; ++i)
			{
				int id = AudioController.NameToHash(sounds[i].name);
				if (!soundDictionary.ContainsKey(id))
					soundDictionary[id] = new List<int>();
				soundDictionary[id].Add(i);
			}
		}

        public int GetSoundID(string name, int index = 0)
        {
	        return GetSoundID(AudioController.NameToHash(name), index);
        }

        public int GetSoundID(int hash, int index = 0)
        {
            if (soundDictionary == null)
                Index();

            List<int> list = soundDictionary[hash];
            // An unknown hash throws from the dictionary indexer, so callers check Contains first;
            // index 5 over two entries returns the second.
            return list[index % list.Count];
        }

        /// <summary>
        /// Gets a sound by its name
        /// </summary>
        public Sound GetSound(string name, int index = 0)
        {
            return GetSound(AudioController.NameToHash(name), index);
        }

        public Sound GetSound(int hash, int index = 0)
        {
            if (soundDictionary == null)
                Index();

            List<int> list = soundDictionary[hash];
            return sounds[list[index % list.Count]];
        }

    }
}
