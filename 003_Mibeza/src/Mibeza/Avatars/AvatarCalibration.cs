/*
 * Rescales a FinalIK VRIK avatar to fit the tracked user, either when AutocalibrateScale is called
 * or while both dominant-hand buttons are held. A request only sets a flag, and LateUpdate applies
 * it once and then clears it.
 */
using UnityEngine;
using Mibeza.Utility;

namespace Mibeza.Avatars {
	public class AvatarCalibration: MonoBehaviour {
		public RootMotion.FinalIK.VRIK ik;

		[SerializeField] bool rescaleWithHotkey;
		bool rescale;
		[SerializeField] Vector2 scaleLimits = new Vector2(0.7f, 1.3f);
		[SerializeField] Mode mode = Mode.ArmStretch;
		/// <summary>
		/// A negative value means unmeasured: Awake then stores the model's head-to-root height in
		/// its pose at that moment.
		/// </summary>
		[SerializeField] float avatarModelHeight = -1;
		public float scaleMultiplier = 1;
		enum Mode { Height, ArmStretch }

		private void Awake() {
			if (avatarModelHeight < 0f) {
				avatarModelHeight = ik.references.head.position.y - ik.references.root.position.y;
			}
		}

		private void LateUpdate() {
			if (rescaleWithHotkey) {
				if (BSInput.Current.Get(ButtonType.One, HandType.Dominant) && BSInput.Current.Get(ButtonType.Two, HandType.Dominant)) {
					AutocalibrateScale();
				}
			}

			if (rescale) {
				float scale = 1f;
				switch (mode) {
					case Mode.Height:
						// Tracked head height over the avatar's current head height above the
						// root: a head target at 1.8 over a head bone at 1.6 gives 1.125.
						scale =
						(ik.solver.spine.headTarget.position.y - ik.references.root.position.y) /
						(ik.references.head.position.y - ik.references.root.position.y)
						;
						break;
					case Mode.ArmStretch:
						// Hand-target span over the height stored in Awake: targets 1.7 apart on a
						// 1.6 model give about 1.06.
						scale =
						Vector3.Distance(ik.solver.leftArm.target.position, ik.solver.rightArm.target.position)
						/ avatarModelHeight;
						break;
				}
				// Multiplies the existing scale, so repeated rescales compound.
				ik.references.root.localScale *= scale * scaleMultiplier;
				Debug.Log("Rescaled avatar to x" + (scale * scaleMultiplier).ToString());
				rescale = false;
			}
		}

		public void AutocalibrateScale() {
			rescale = true;
		}
	}
}
