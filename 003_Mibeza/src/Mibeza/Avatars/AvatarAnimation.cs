using UnityEngine;

namespace Mibeza.Avatars {
	[System.Serializable]
	public class AvatarAnimation {
		public static readonly string Wait = "Wait";
		public static readonly string Idle = "Idle";
		public static readonly string Nod = "Nod";
		public AnimationClip clip;
		public string tags;

		/// <summary>
		/// Keeps data saved under the old field name, so assets serialized before the rename still
		/// load their flag.
		/// </summary>
		[UnityEngine.Serialization.FormerlySerializedAs("fallback")]
		public bool idle; // if true this clip can be used as a fallback when no other animations match
		[System.NonSerialized]
		public int lastUsed = 0;

		/// <summary>
		/// Any on either the clip or the request matches every stance in FindAnimation.
		/// </summary>
		public Stances stance = Stances.Any;

		[Range(0f, 1f)]
		public float IKStrength = 1f;

	}
}
