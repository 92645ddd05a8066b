/*
 * Marks a place where an avatar can sit, stand or lie, and carries the IK targets and bend goals
 * for that pose plus the seat height to use. Setting Occupied toggles an optional shadow object,
 * and Start syncs the shadow with the initial value. Hand IK targets and the elbow bend weight can
 * be saved from avatarIk; they are put back when the seat is disabled or destroyed.
 */
using UnityEngine;
using RootMotion.FinalIK;

namespace Mibeza.Avatars {
	public class AvatarSeat: MonoBehaviour {
		/// <summary>
		/// Equal to the serialized defaults of seatHeight and wheelChairHeight.
		/// </summary>
		public static readonly float DefaultSeatHeight = 0.53f;
		[System.Serializable]
		public class SeatingArea {
			public string SeatArea;
			public string SeatID;
			public SeatingArea() { }
		}
		public SeatingArea seatingArea;
		public bool standingSeat;
		[Tooltip("If true, the seat is a bed, and the avatar will be laid down. Please note bed does not support embodied placement. Only to use on mentors.")]
		public bool bedSeat;

		public float seatHeight = 0.53f;

		public bool wheelchairAvailable;
		public float wheelChairHeight = 0.53f;


		public Transform pelvisTarget;
		public Transform leftLegTarget;
		public Transform rightLegTarget;
		public Transform leftLegBendGoal;
		public Transform rightLegBendGoal;
		public Transform leftElbowGoal;
		public Transform rightElbowGoal;
		public Transform mirrorLocation;
		public GameObject shadow;
		private bool occupied = false;
		public bool Occupied {
			get { return occupied; }
			set {
				occupied = value;
				if (shadow) {
					shadow.SetActive(value);
				}
			}
		}

		private void Start() {
			if (shadow) {
				shadow.SetActive(occupied);
			}
		}

		/// <summary>
		/// Wheelchair height is used only when the avatar is disabled and a wheelchair is
		/// available; every other combination uses seatHeight.
		/// </summary>
		public float GetHeightFor(Avatar avatar) {
			if (!avatar.isDisabled || !wheelchairAvailable) {
				return seatHeight;
			}
			else {
				return wheelChairHeight;
			}
		}

		VRIK avatarIk = null;

		Transform previousLeftHandTarget = null;
		Transform previousRightHandTarget = null;

		float previousElbowBendGoalWeight;

		private void OnDestroy() {
			RestoreHandSettings();
		}

		private void OnDisable() {
			RestoreHandSettings();
		}

		/// <summary>
		/// Only the left arm's bend-goal weight is stored; RestoreHandSettings applies it to both
		/// arms.
		/// </summary>
		private void SaveHandSettings() {
			if (avatarIk != null) {
				previousLeftHandTarget = avatarIk.solver.leftArm.target;
				previousRightHandTarget = avatarIk.solver.rightArm.target;
				previousElbowBendGoalWeight = avatarIk.solver.leftArm.bendGoalWeight;
			}
		}

		/// <summary>
		/// Restores nothing unless both hand targets were saved. It runs from both OnDisable and
		/// OnDestroy, so it may be applied twice.
		/// </summary>
		private void RestoreHandSettings() {
			if (avatarIk != null && previousLeftHandTarget != null && previousRightHandTarget != null) {
				avatarIk.solver.leftArm.target = previousLeftHandTarget;
				avatarIk.solver.leftArm.bendGoalWeight = previousElbowBendGoalWeight;
				avatarIk.solver.rightArm.target = previousRightHandTarget;
				avatarIk.solver.rightArm.bendGoalWeight = previousElbowBendGoalWeight;
			}
		}
	}
}
