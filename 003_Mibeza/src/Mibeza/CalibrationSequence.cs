using DG.Tweening;
using UnityEngine;
using System.Collections;
using TMPro;
using VRKB.Demo;
using Mibeza.Utility;
using Mibeza.VR;
using Mibeza.UI;

namespace Mibeza
{
	/// <summary>
	/// Measures standing eye height and shoulder width from a T-pose and saves them to the user
	/// profile.
	/// </summary>
	public class CalibrationSequence : Sequence
	{
		/// <summary>
		/// Worked example: hands 0.6 m apart with 0.8 m arms give (0.6 + 1.6) * 1.1 = 2.42 as the
		/// height estimate.
		/// </summary>
		public float heightScaleFudge = 1.1f;       // scale factor based on observation
		public float shoulderScaleFudge = 0.95f;    // scale factor based on observation
		public float eyeShoulderDistance = 0.3f;    // distance down from the eye height and out on the X axis that we display the handle measure tape 
		public PopupUI instructions1;
		public CanvasGroup readyButton;
		public MeasuringTape shoulderMeasure;
		public MeasuringTape armLeftMeasure;
		public MeasuringTape armRightMeasure;
		public TextMeshProUGUI measureText;
		[Tooltip("Prints lots of messages to the console if enabled")]
		public bool debugEnabled = false;
		public TextMeshProUGUI triggerText;

		private bool measuring = true;
		private float holdTriggerTime;
		/// <summary>
		/// Not read anywhere in this class, and neither is holdTriggerTime.
		/// </summary>
		const float MAX_HOLD_TRIGGER_TIME = 2.0f;   // two seconds of holding trigger
		const float MAX_VOLUME_LEVEL = 6f;
		const float HAND_EYE_MISMATCH_TOLERANCE = 0.2f;     // max allowed error for eye to hand distance
		const float MIN_HAND_DISTANCE = 0.25f;   // minimum distance between the hands
		const float MAX_HAND_DISTANCE = 0.67f;    // maximum distance between the hands
		const float MIN_ARM_LENGTH = 0.5f;          // minimum line for arm length       
		const float MAX_ARM_LENGTH = 1.8f;          // maximum line for arm length       
		const float MAX_HEAD_HAND_YDISTANCE = 0.4f; // maximum vertical distance between eye and hand before we throw it out

		const float AVERAGE_HEIGHT = 1.6f;
		const float AVERAGE_SHOULDER_WIDTH = 0.35f;

		private bool calibrationComplete = false;
		private float shoulderDistanceEstimate;
		private float eyeHeightEstimate;
		private string measureFormatText;

		protected override IEnumerator TimelineCR()
		{
			// Hard pause is turned off for the rest of the sequence and is not turned back on
			// here.
			AppSettings.HardPauseAllowed = false;

			var rig = PlayerRigManager.Instance.ActiveRig;
			var profile = Singleton<UserProfileManager>.Instance.userProfile;

			// Set up measuring tape
			shoulderMeasure.SetPoints(rig.leftHandTarget, rig.rightHandTarget);
			measureFormatText = Localisation.GetText("MEASURE_TEXT", true);

			// Dim 'trigger to complete' button
			readyButton.alpha = 0.5f;

			// Show calibration dialog
			yield return instructions1.ShowCR();

			calibrationComplete = false;
			holdTriggerTime = 0;

			// Wait until the user calibrates
			var readyForTrigger = false;

			// The pose is checked again every frame; the trigger only counts on a frame whose pose
			// passes every bounds check.
			while (!calibrationComplete)
			{
				if (CalculateBodyDimensionsFromPose(rig, out shoulderDistanceEstimate, out eyeHeightEstimate))
				{
					// if we weren't previously within the measure range show the "Trigger to complete" button
					// can only show the trigger button when the measurements are within range
					if (!readyForTrigger)
					{
						readyButton.DOFade(1.0f, 0.3f);
						triggerText.DOFade(1.0f, 0.3f);
					}
					readyForTrigger = true;

					// Trigger pulled?
					if (BSInput.Current.GetDown(ButtonType.Trigger, HandType.Left) ||
						BSInput.Current.GetDown(ButtonType.Trigger, HandType.Right))
					{
						profile.standingEyeHeight = eyeHeightEstimate;
						profile.shoulderWidth = shoulderDistanceEstimate;
						// The live eye height at the moment of the trigger press is stored as
						// sitting height, whatever the pose.
						profile.sittingHeight = rig.eyeTarget.position.y;

						calibrationComplete = true;
					}
				}
				else
				{
					if (readyForTrigger)
					{
						readyButton.DOFade(0.0f, 0.3f);
						triggerText.DOFade(0.0f, 0.3f);
					}
					readyForTrigger = false;
				}

				yield return null;
			}

			// Hide tape measure
			armLeftMeasure.gameObject.SetActive(false);
			armRightMeasure.gameObject.SetActive(false);
			shoulderMeasure.gameObject.SetActive(false);

			Debug.Log("User height calculated at " + profile.standingEyeHeight.ToString()
				+ " and shoulderWidth at " + profile.shoulderWidth.ToString());

			// Save estimate for future summoning
			Singleton<UserProfileManager>.Instance.Save(true);

			// UI GOES AWAY
			yield return instructions1.HideCR();

			yield return new WaitForSeconds(2.0f);
		}

		#region MonoBehaviour functions
		/// <summary>
		/// Runs every frame until calibration ends, even before TimelineCR has read
		/// measureFormatText.
		/// </summary>
		protected void Update()
		{
			if (!calibrationComplete)
			{
				// UPDATE TAPE MEASURES
				var shoulderWidth = shoulderMeasure.Length;
				Vector3 eyeShoulderVector = Vector3.down * eyeShoulderDistance;

				// set arms by setting the distance from the base (eyetarget) so that we know the exact dimensions of the arm.
				var eyeTarget = PlayerRigManager.Instance.ActiveRig.eyeTarget;

				// Each arm tape starts half the current shoulder tape length to the side of the
				// eye, then eyeShoulderDistance lower in world space.
				Vector3 lArmBase = eyeTarget.TransformPoint(Vector3.left * shoulderWidth * 0.5f);
				lArmBase += eyeShoulderVector;
				Vector3 rArmBase = eyeTarget.TransformPoint(Vector3.right * shoulderWidth * 0.5f);
				rArmBase += eyeShoulderVector;

				armLeftMeasure.SetPoints(PlayerRigManager.Instance.ActiveRig.leftHandTarget.position, lArmBase);
				armRightMeasure.SetPoints(PlayerRigManager.Instance.ActiveRig.rightHandTarget.position, rArmBase);

				// Shows centimetres, cut off rather than rounded; 0.357 m shows as 35.
				measureText.text = string.Format(measureFormatText, (int)(shoulderDistanceEstimate * 100), (int)((armLeftMeasure.Length + armRightMeasure.Length) * 0.5f * 100));
			}
		}
		#endregion

		/// <summary>
		/// Calculate the user's shoulder width and height from the hand and eye targets.
		/// The arm length is taken from a right triangle whose hypotenuse is the average
		/// eye to hand distance and whose other side is half the distance between the hands:
		///		  armLength = sqrt(eyeHandDistance^^2 - (handDistance * 0.5)^^2)
		///		  shoulder width = hand distance * shoulderScaleFudge
		///		  user height = (hand distance + (arm length * 2)) * heightScaleFudge
		/// </summary>
		/// <param name="rig"></param>
		/// <param name="shoulderDistance"></param>
		/// <param name="height"></param>
		/// <returns>False if the pose is out of bounds.</returns>
		public bool CalculateBodyDimensionsFromPose(PlayerRig rig, out float shoulderDistance, out float height)
		{
			// On rejection the outputs stay at the averages, but callers must check the return
			// value, not these values.
			height = AVERAGE_HEIGHT;	// output and return height unchanged if calcs are out of bounds
			shoulderDistance = AVERAGE_SHOULDER_WIDTH;
			float handDistance = (rig.leftHandTarget.position - rig.rightHandTarget.position).magnitude;

			// Is eye to hand distance too dissimilar?
			float lHandEyeDistance = (rig.eyeTarget.position - rig.leftHandTarget.position).magnitude;
			float rHandEyeDistance = (rig.eyeTarget.position - rig.rightHandTarget.position).magnitude;
			// Example: 0.9 m and 0.65 m to each hand differ by 0.25, which is over 0.2, so the
			// pose is rejected.
			if (Mathf.Abs(lHandEyeDistance - rHandEyeDistance) > HAND_EYE_MISMATCH_TOLERANCE)
			{
				// too dissimilar throw it out
				if (debugEnabled)
				{
					Debug.Log("Hand Eye mismatch suggests bad pose, lHandEyeDistance = " + lHandEyeDistance.ToString() + " rHandEyeDistance = " + rHandEyeDistance.ToString());
				}
				return false;
			}

			// Is the hand to hand distance in the bounds
			if (handDistance < MIN_HAND_DISTANCE || handDistance > MAX_HAND_DISTANCE)
			{
				// out of bounds reject it
				if (debugEnabled)
				{
					Debug.Log("handDistance out of bounds = " + handDistance.ToString());
				}
				return false;
			}

			// Is the arm calc within bounds
			var halfHandEyeDistance = (lHandEyeDistance + rHandEyeDistance) * 0.5f;
			// Example: mean eye-hand distance 0.85 and hand distance 0.6 give sqrt(0.7225 - 0.09)
			// ≈ 0.795.
			var armLength = Mathf.Sqrt((halfHandEyeDistance * halfHandEyeDistance) - (handDistance * 0.5f * (handDistance * 0.5f)));
			if (armLength < MIN_ARM_LENGTH || armLength > MAX_ARM_LENGTH)
			{
				// Implies bad pose, arm is too big or too small to represent by accident/not deliberately 
				if (debugEnabled)
				{
					Debug.Log("Arm Length invalid = " + armLength.ToString());
				}
				return false;
			}

			// Same as checking that we're not touching our chests.
			// Check we're not incredibly low
			if (Mathf.Abs(rig.eyeTarget.position.y - rig.rightHandTarget.position.y) > MAX_HEAD_HAND_YDISTANCE || Mathf.Abs(rig.eyeTarget.position.y - rig.leftHandTarget.position.y) > MAX_HEAD_HAND_YDISTANCE)
			{
				// Implies bad pose - probably pickng something up or arms are too low to say anything reliable
				if (debugEnabled)
				{
					Debug.Log("Arms too low");
				}
				return false;
			}

			shoulderDistance = handDistance * shoulderScaleFudge;
			height = ((handDistance) + (armLength * 2.0f)) * heightScaleFudge;

			if (debugEnabled)
			{
				Debug.Log("Estimated handeyeDistance = " + halfHandEyeDistance.ToString() + ", shoulder distance = " + handDistance.ToString() + " to make height = " + height.ToString());
			}

			return true;
		}
	}
}
