/*
 * Holds a list of animation clips and picks one at random by tag and stance. FindAnimation and
 * FindRandomAnimationOfStance both filter the array into candidate indices and choose one
 * uniformly with UnityEngine.Random. They stamp the pick with a running call counter and publish
 * it through the static lastUsedAnimation. Index builds a separate tag-to-clip dictionary from the
 * same comma-separated tags, while the finders scan the array directly.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Mibeza.Avatars {
	[CreateAssetMenu(fileName = "AvatarAnimationSet", menuName = "Mibeza/AvatarAnimationSet", order = 1)]
	public class AvatarAnimationSet : ScriptableObject {
		public AvatarAnimation[] animations;

		[System.NonSerialized]
		private Dictionary<string, List<AnimationClip>> dictionary;
		/// <summary>
		/// Shared by both finders: each successful pick takes the current value and then increments
		/// it, so the most recent pick holds the highest lastUsed.
		/// </summary>
		private int calls;

		/// <summary>
		/// Above 0, FindAnimation logs its choice or its failure; above 1, both finders also log
		/// every candidate.
		/// </summary>
		public static int debugLevel; // verbosity of the log

		/// <summary>
		/// Static, so it is shared by every set and holds the latest result of either finder,
		/// including null when nothing matched.
		/// </summary>
		public static AvatarAnimation lastUsedAnimation;

		[Space(10)]
		[Header("Editor Imports")]
		public string importPath;


		/// <summary>
		/// Tags are split on commas without trimming, so "Idle, Nod" files the clip under "Idle"
		/// and " Nod". A tag repeated on one clip adds that clip to its list twice, and each call
		/// replaces the whole dictionary.
		/// </summary>
		public void Index() {
			dictionary = new Dictionary<string, List<AnimationClip>>();
			for (int i = 0; i < animations.Length; i++) {
				string[] tags = animations[i].tags.Split(',');
				for (int j = 0; j < tags.Length; j++) {
					if (!dictionary.ContainsKey(tags[j])) {
						dictionary[tags[j]] = new List<AnimationClip>();
					}
					dictionary[tags[j]].Add(animations[i].clip);
				}
			}
		}

		/// <summary>
		/// Stance passes if either side is Any or both are equal. With exactMatch false, the tag
		/// only has to be a case-insensitive substring of the whole tags string, so "Nod" also
		/// matches "Nodding,Wait". Returns null when there are no candidates.
		/// </summary>
		public AvatarAnimation FindAnimation(string tag, Stances stance = Stances.Any, bool exactMatch = false) {
			AvatarAnimation tempSelected = null;
			List<int> compatibles = new List<int>();

			// Filter anims by stance and tag
			for (int i = 0; i < animations.Length; i++) {
				if (CheckTagsMatches(animations[i].tags, tag, exactMatch)) {
					if (animations[i].stance == stance || stance == Stances.Any || animations[i].stance == Stances.Any) {
						compatibles.Add(i);
					}
				}
			}

			if (debugLevel > 1) {
				string str = "";
				for (int i = 0; i < compatibles.Count; i++) {
					str += animations[compatibles[i]].clip.name + " ";
				}
				Debug.Log(compatibles.Count.ToString() + " candidates found matching criteria: " + str);
			}

			if (compatibles.Count > 0) {
				int index = compatibles[UnityEngine.Random.Range(0, compatibles.Count)];
				tempSelected = animations[index];
				tempSelected.lastUsed = calls++;
			}

			if (debugLevel > 0) {
				if (tempSelected != null) {
					Debug.Log("Selected clip " + tempSelected.clip.name + " from tags " + tag + " and stance " + stance.ToString() + ". Length " + tempSelected.clip.length.ToString());
				}
				else {
					Debug.Log("FAIL: Could not find an appropiate clip from tags " + tag + " and stance " + stance.ToString());
				}
			}
			lastUsedAnimation = tempSelected;
			return tempSelected;
		}

		/// <summary>
		/// Exact mode compares each untrimmed comma-separated entry case-insensitively, so an entry
		/// " Idle" does not equal "Idle".
		/// </summary>
		private bool CheckTagsMatches(string tags, string compareTag, bool exactMatch = false) {
			if (exactMatch) {
				var split = tags.Split(',');
				bool match = false;
				foreach(var t in split) {
					if (t.ToLower().Equals(compareTag.ToLower())) {
						match = true;
						break;
					}
				}
				return match;
			}
			else {
				return tags.Contains(compareTag, System.StringComparison.OrdinalIgnoreCase);
			}
		}

		/// <summary>
		/// Requires the clip's stance to equal the argument exactly, so clips marked Any are left
		/// out unless Any is asked for. The choice itself is never logged here.
		/// </summary>
		public AvatarAnimation FindRandomAnimationOfStance(Stances stance) {
			AvatarAnimation tempSelected = null;
			List<int> compatibles = new List<int>();

			// Filter anims by stance
			for (int i = 0; i < animations.Length; i++) {
				if (animations[i].stance == stance) {
					compatibles.Add(i);
				}
			}

			if (debugLevel > 1) {
				string str = "";
				for (int i = 0; i < compatibles.Count; i++) {
					str += animations[compatibles[i]].clip.name + " ";
				}
				Debug.Log(compatibles.Count.ToString() + " candidates found matching criteria: " + str);
			}

			if (compatibles.Count > 0) {
				int index = compatibles[UnityEngine.Random.Range(0, compatibles.Count)];
				tempSelected = animations[index];
				tempSelected.lastUsed = calls++;
			}

			lastUsedAnimation = tempSelected;
			return tempSelected;
		}
	}
}
