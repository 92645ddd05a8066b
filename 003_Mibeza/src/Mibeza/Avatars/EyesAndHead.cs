/*
 * Turns an avatar's head and eyes toward lookAtTarget. Each Update, UpdateHead eases the LookAtIK
 * solver's IKPosition and weight toward the target, blending from the previous aim when the target
 * changes. Each LateUpdate, UpdateEyes aims per-eye helper transforms at the target, adds eye
 * spread and a random look-away offset, and writes the result straight to the eye bones.
 * CalibrateEyes runs once from Awake and builds the rest rotations and helpers, so the eye arrays
 * are valid only after it. A seat-change event resets the head weight, and both updates are
 * skipped while the app is soft-paused.
 */
using UnityEngine;

namespace Mibeza.Avatars
{
    // This component makes an avatar's eyes look at the referenced target,
    // using the eye bones of the avatar (not IK though).
    [RequireComponent(typeof(RootMotion.FinalIK.LookAtIK))]
    public class EyesAndHead : MonoBehaviour
    {
        /// <summary>
        /// UpdateHead and UpdateEyes both read this every frame. Assigning through LookAtTarget
        /// also restarts the eye-contact timer; writing the field directly does not.
        /// </summary>
        public Transform lookAtTarget;

        /// <summary>
        /// This is the upper bound for the solver weight. It is multiplied by IKWeightScale before
        /// it caps the 1.5 per second ramp in UpdateHead.
        /// </summary>
        [Range(0, 1)] public float headIKWeight = 1f;

        // Head/eye rotation
        public Quaternion[] eyeRotationalOffsets = new[]
        {
            Quaternion.Euler(0f, 270f, 180f), Quaternion.Euler(0f, 270f, 180f)
        };

        /// <summary>
        /// Switching targets forces eye contact for the next 3 seconds before CalculateLookAway may
        /// start a look-away. It also clears the solver's own target so that IKPosition alone
        /// steers the head.
        /// </summary>
        public Transform LookAtTarget
        {
            get => lookAtTarget;
            set
            {
                lookAtTarget = value;
                eyeContact = true;
                nextEyeContactUpdateTime = Time.time + 3f;
                if (ik)
                {
                    // The head IK is eased towards the new target through IKPosition in
                    // UpdateHead, while the eyes read lookAtTarget each frame.
                    ik.solver.target = null;
                }
            }
        }

        /// <summary>
        /// GetEyeTargetAngle compares eyeForward's local rotation with each helper's local rotation
        /// to get the angle that maxEyeAngle limits. Its world forward is the reference for
        /// automatic offsets.
        /// </summary>
        [Header("Bones")]
        [Tooltip("We need a transform that represents the forward direction of the face")]
        public Transform eyeForward;
        /// <summary>
        /// UpdateHead measures and turns the head direction from this bone's world position, and
        /// ResetHead parks the IK position on it.
        /// </summary>
        [Tooltip("Head bone on which we will apply IK to")]
        public Transform headBone;
        /// <summary>
        /// Index 0 gets the negative spread yaw and index 1 the positive one. eyeRotations holds
        /// two entries, so UpdateEyes can drive at most two bones.
        /// </summary>
        [Tooltip("Left and then Right Eye in that order (or spreadeyes will miscalcuate)")]
        public Transform[] eyeBones;        

        /// <summary>
        /// If either helper is further than this many degrees from eyeForward, both eyes return to
        /// rest instead of tracking.
        /// </summary>
        [Header("Constraints")]
        [Tooltip("Maximum angle from the forward position the eyes are allowed to move from before snapping back")]
        public float maxEyeAngle = 20f;       

        /// <summary>
        /// When set, CalibrateEyes replaces the serialized eyeRotationalOffsets with the rotation
        /// from eyeForward's forward to each eye bone's rest forward.
        /// </summary>
        [SerializeField]
        private bool autoRotationOffsets;

        /// <summary>
        /// Half of this value is the opposite side of a triangle whose adjacent side is the target
        /// distance. With 0.1 at 1 unit, atan2(0.05, 1) adds about 2.9 degrees of yaw per eye, and
        /// less as the target moves away.
        /// </summary>
        [SerializeField]
        [Tooltip("Change the cross-eyedness of the eyes - normally leave at 0")]
        private float eyeSpread;

        /// <summary>
        /// This is the time at which CalculateLookAway next flips between eye contact and looking
        /// away.
        /// </summary>
        private float nextEyeContactUpdateTime;
        /// <summary>
        /// Pitch (x) and yaw (y) in degrees, applied on top of the gaze; both are zero during eye
        /// contact.
        /// </summary>
        private Vector2 lookAwayAngularOffset;

        /// <summary>
        /// Look-away duration range in seconds, before scaling by one minus stareIntensity.
        /// </summary>
        private static readonly Vector2 lookAwayTimes = new Vector2(0.5f, 3f);
        /// <summary>
        /// Eye-contact duration range in seconds; it is not scaled by stareIntensity.
        /// </summary>
        private static readonly Vector2 eyeContactTimes = new Vector2(3.5f, 5f);
        /// <summary>
        /// Maximum look-away pitch (x) and yaw (y) in degrees, drawn symmetrically around zero.
        /// </summary>
        private static readonly Vector2 lookAwayAmount = new Vector2(2f, 10f);

        /// <summary>
        /// This is the fraction of the remaining angle the eyes cover in each LateUpdate. At half
        /// per frame, they cover 87.5 percent after three frames, so the speed depends on frame
        /// rate.
        /// </summary>
        private const float eyeFollowSpeed = 0.5f;

        private RootMotion.FinalIK.LookAtIK ik;
        private Transform virtualTarget;

        /// <summary>
        /// At 0.3, a look-away of 0.5 to 3 seconds shrinks to 0.35 to 2.1 seconds. At 1 it shrinks
        /// to zero, so eye contact resumes on the next frame.
        /// </summary>
        [Header("Controls")]
        [Range(0, 1)]
        [SerializeField]
        [Tooltip("How much of the time the avatar makes eye contact, 0 = never, 0.5 = normal 1 = always")]
        private float stareIntensity = 0.3f;

        /// <summary>
        /// This holds the target seen by the previous UpdateHead; a mismatch starts a new blend.
        /// </summary>
        private Transform lastLookAtTarget;
        /// <summary>
        /// This is the offset from headPivotPosition to the aim point. It is turned with Slerp and
        /// RotateTowards, so the aim swings around the head pivot.
        /// </summary>
        private Vector3 headDirection;
        private Vector3 headPivotPosition;
        /// <summary>
        /// This is the aim point at the moment of a target switch. IKPosition blends from it to
        /// targetHeadIKPosition by switchWeight.
        /// </summary>
        private Vector3 headLastPosition;

        /// <summary>
        /// These are the RotateTowards limits: at most 4 radians per second of turn, and up to 4
        /// units of length change per call, since the length limit is not scaled by deltaTime.
        /// </summary>
        private const float maxRadiansDelta = 4f;
        private const float maxMagnitudeDelta = 4f;
        /// <summary>
        /// This is the rate for the frame-scaled lerps. At 60 fps, each step covers about 7 / 60 =
        /// 0.117 of the remaining gap.
        /// </summary>
        private const float slerpSpeed = 7f;

        // Used to lerp between different head targets when they switch - to avoid sudden jumps leading to wrapped neck when the head can't keep up
        private float switchWeight;

        /// <summary>
        /// Eye local rotations are captured at calibration and used as the out-of-range pose
        /// relative to each eye's parent.
        /// </summary>
        public Quaternion[] restingLocalRotation;
        /// <summary>
        /// There is one helper per eye, parented beside its eye bone with the same local pose.
        /// LookAt aims each helper, so its rotation gives the tracking pose and its local rotation
        /// feeds the angle check.
        /// </summary>
        private Transform[] targetTransforms;
        /// <summary>
        /// This lags behind the target position through the same lerp, so the head follows a moving
        /// target smoothly.
        /// </summary>
        private Vector3 targetHeadIKPosition;

        [Header("Debug")]
        [Tooltip("Hide the ray in the editor view")]
        public bool showGizmos = true;
        [Tooltip("disable the eye calculation - just for debugging.")]
        public bool updateEyes = true;

        [ReadOnly]
        public Vector3 lOffset;
        [ReadOnly]
        public Vector3 rOffset;
        /// <summary>
        /// These are the latest per-eye angles from GetEyeTargetAngle, refreshed on every
        /// UpdateEyes for inspection.
        /// </summary>
        [ReadOnly]
        public float angleR;
        [ReadOnly]
        public float angleL;

        /// <summary>
        /// This starts true while the timer is zero, so the first UpdateEyes normally begins a
        /// look-away at once unless LookAtTarget was assigned first.
        /// </summary>
        private bool eyeContact = true;
        
        /// <summary>
        /// The auto property starts at 0, so the head weight cap stays 0 until a caller sets it.
        /// </summary>
        public float IKWeightScale { get; set; }

        /// <summary>
        /// Init calls this once. Each helper copies its eye's local pose, so a new helper starts at
        /// the eye's rest rotation. Reading offsets 0 and 1 at the end needs at least two entries.
        /// </summary>
        private void CalibrateEyes()
        {
            restingLocalRotation = new Quaternion[eyeBones.Length];
            targetTransforms = new Transform[eyeBones.Length];

            if (autoRotationOffsets)
                eyeRotationalOffsets = new Quaternion[eyeBones.Length];

            for (var i = 0; i < eyeBones.Length; i++)
            {
                restingLocalRotation[i] = eyeBones[i].localRotation;
                targetTransforms[i] = new GameObject(eyeBones[i].name + "-target").transform;
                targetTransforms[i].parent = eyeBones[i].parent;

                targetTransforms[i].localPosition = eyeBones[i].localPosition;
                targetTransforms[i].localRotation = eyeBones[i].localRotation;
                targetTransforms[i].localScale = eyeBones[i].localScale;

                if (autoRotationOffsets)
                    eyeRotationalOffsets[i] = Quaternion.FromToRotation(eyeForward.forward, eyeBones[i].forward);
            }
            
            // just for debugging
            lOffset = eyeRotationalOffsets[0].eulerAngles;
            rOffset = eyeRotationalOffsets[1].eulerAngles;
        }

        /// <summary>
        /// Per-character entries are applied after the all-characters value, so an entry matching
        /// this GameObject's name wins. With no override or no match, the current value stays.
        /// </summary>
        public void UpdateStareIntensity()
        {
            // scenario override stare intensity
            var currentScenario = Utility.Singleton<ScenarioManager>.Instance.CurrentScenario;
            if (currentScenario.overrideAllCharactersStareIntensity)
                stareIntensity = currentScenario.stareIntensity;
            if (currentScenario.overrideCharacterStareIntensity)
            {
                var characterStareIntensityElement =
                    currentScenario.charactersStareIntensity.Find(element => element.character == name);
                if (characterStareIntensityElement != null)
                    stareIntensity = characterStareIntensityElement.stareIntensity;
            }
        }

        /// <summary>
        /// Both the eased target and the blend start are seeded with the solver's current
        /// IKPosition. Otherwise targetHeadIKPosition would lerp out from the zero vector.
        /// </summary>
        private void Init()
        {
            ik = GetComponent<RootMotion.FinalIK.LookAtIK>();
            targetHeadIKPosition = headLastPosition = ik.solver.IKPosition;
            CalibrateEyes();

            // Subscribe to AvatarMovedSeatEvent
            EventsManager.Subscribe<AvatarMovedSeatEvent>(ResetHead);
        }

        private void Awake()
        {
            Init();
        }

        /// <summary>
        /// The head runs in Update to set solver inputs. The eyes run in LateUpdate, after the
        /// Animator has posed the skeleton, so the eye rotations written there are not replaced by
        /// that frame's animation.
        /// </summary>
        private void Update()
        {
            if (!AppSettings.SoftPaused)
                UpdateHead();
        }

        private void LateUpdate()
        {
            if (!AppSettings.SoftPaused && updateEyes)
                UpdateEyes();
        }

        /// <summary>
        /// When the timer expires, this toggles between two states. From contact, it draws an
        /// offset (pitch within ±2 degrees, yaw within ±10) and a shortened look-away time. From
        /// looking away, it clears the offset and holds contact for 3.5 to 5 seconds.
        /// </summary>
        private void CalculateLookAway()
        {
            if (nextEyeContactUpdateTime < Time.time)
            {
                if (eyeContact)
                {
                    lookAwayAngularOffset = new Vector2(
                        Random.Range(-lookAwayAmount.x, lookAwayAmount.x),
                        Random.Range(-lookAwayAmount.y, lookAwayAmount.y));
                    nextEyeContactUpdateTime = Time.time + Random.Range(lookAwayTimes.x, lookAwayTimes.y) * (1 - stareIntensity);
                    eyeContact = false;
                }
                else
                {
                    eyeContact = true;
                    nextEyeContactUpdateTime = Time.time + Random.Range(eyeContactTimes.x, eyeContactTimes.y);
                    lookAwayAngularOffset = Vector2.zero;
                }
            }
        }

        /// <summary>
        /// With a target, each helper is aimed, yawed by the spread and tilted by the look-away
        /// offset, and then both angles are checked against maxEyeAngle. The eyes then move halfway
        /// toward one of two poses. In range, that is the helper rotation times the calibration
        /// offset. Out of range or with no target, it is the rest rotation under the current parent
        /// plus the look-away offset.
        /// </summary>
        private void UpdateEyes()
        {
            CalculateLookAway();

            // for gizmos
            angleL = GetEyeTargetAngle(0);
            angleR = GetEyeTargetAngle(1);

            if (lookAtTarget != null)
            {
                
                for (var i = 0; i < eyeBones.Length; i++)
                {
                    targetTransforms[i].LookAt(lookAtTarget.position);
                    var lookAwayAngularOffsetRotation = Quaternion.Euler(lookAwayAngularOffset.x, lookAwayAngularOffset.y, 0f);
                    
                    var distance = Vector3.Distance(lookAtTarget.position, eyeBones[i].position);
                    var angleToAdd = Mathf.Atan2(eyeSpread * 0.5f, distance) * Mathf.Rad2Deg;
                    
                    // Rotate defaults to self space, so the yaw turns about each helper's own up
                    // axis after LookAt.
                    targetTransforms[i].Rotate(Vector3.up, angleToAdd * (i == 0 ? -1 : 1));
                    
                    targetTransforms[i].rotation *= lookAwayAngularOffsetRotation;
                }

                inRange = TargetInAngularRange(maxEyeAngle);
            }
            else
                inRange = false;

            for (var i = 0; i < eyeBones.Length; i++)
            {
                var lookAwayAngularOffsetRotation = Quaternion.Euler(lookAwayAngularOffset.x, lookAwayAngularOffset.y, 0f);
                eyeRotations[i] = Quaternion.Lerp(eyeRotations[i], inRange
                                                          ? targetTransforms[i].rotation * eyeRotationalOffsets[i] // Rotate only if in range, otherwise return to initial rotation.
                                                          : eyeBones[i].parent.rotation * lookAwayAngularOffsetRotation * restingLocalRotation[i], eyeFollowSpeed);

                eyeBones[i].rotation = eyeRotations[i];
            }
        }


        /// <summary>
        /// On a target change, this chooses where the blend starts. If the old target was null and
        /// the weight is zero, the head starts directly at the new target because nothing is
        /// visible yet; otherwise it starts from the current IKPosition. switchWeight then rises
        /// toward 1, and the aim is re-expressed as a direction from the head bone that is slerped
        /// and rotated toward the new point.
        /// </summary>
        private void UpdateHead()
        {
            if (lastLookAtTarget != lookAtTarget)
            {
                // if previous target is null, make sure the model's IK doesn't hard jump. Just use its current knowledge.
                
                if (lastLookAtTarget == null && lookAtTarget != null && ik.solver.IKPositionWeight <= 0f)
                {
                    headLastPosition = lookAtTarget.position;
                    headDirection = lookAtTarget.position - headPivotPosition;
                    ik.solver.IKPosition = lookAtTarget.position;
                }
                else
                {
                    headLastPosition = ik.solver.IKPosition;
                    headDirection = ik.solver.IKPosition - headPivotPosition;
                }

                lastLookAtTarget = lookAtTarget;

                switchWeight = 0f;
            }

            // This restarts at 0 on a switch. At 60 fps it reaches about 0.12 after one frame and
            // about 0.71 after ten.
            switchWeight = Mathf.Lerp(switchWeight, 1f, Time.deltaTime * slerpSpeed);

            headPivotPosition = headBone.position;

            if (lookAtTarget != null)
            {
                targetHeadIKPosition = Vector3.Lerp(targetHeadIKPosition, lookAtTarget.position, Time.deltaTime * slerpSpeed);
                ik.solver.IKPosition = Vector3.Lerp(headLastPosition, targetHeadIKPosition, switchWeight);

                var targetHeadDirection = ik.solver.IKPosition - headPivotPosition;
                headDirection = Vector3.Slerp(headDirection, targetHeadDirection, Time.deltaTime * slerpSpeed);

                headDirection = Vector3.RotateTowards(headDirection, targetHeadDirection, Time.deltaTime * maxRadiansDelta, maxMagnitudeDelta);
                // IKPosition is rebuilt from the pivot each frame, so a moving head bone carries
                // the aim point with it.
                ik.solver.IKPosition = headPivotPosition + headDirection;

                // The weight rises by 1.5 per second, going from 0 to 1 in about 0.67 seconds,
                // capped at headIKWeight times IKWeightScale. If the cap falls below the current
                // weight, the weight drops to the cap at once.
                ik.solver.IKPositionWeight = Mathf.Min(headIKWeight * IKWeightScale, ik.solver.IKPositionWeight + Time.deltaTime * 1.5f);
            }
            else
            {
                // With no target, the weight fades at the same rate, so a full weight reaches zero
                // in about 0.67 seconds.
                ik.solver.IKPositionWeight = Mathf.Max(0f, ik.solver.IKPositionWeight - Time.deltaTime * 1.5f);
            }
        }

        /// <summary>
        /// This acts only when the event's avatar is this object's Avatar component. Once the
        /// weight is zero, a later switch from a null target makes UpdateHead start directly at the
        /// new target.
        /// </summary>
        private void ResetHead(AvatarMovedSeatEvent e)
        {
            // If this avatar just changed seats, reset its head weight to avoid spasms
            var avatar = GetComponent<Avatar>();

            if (e.avatar == avatar)
            {
                headPivotPosition = headBone.position;
                ik.solver.IKPositionWeight = 0f;
                ik.solver.IKPosition = headPivotPosition;
            }
        }

        private float GetEyeTargetAngle(int i)
        {
            // quaternion.Angle returns the angle from the rotation of one vector to another
            // returns a float in the 0 to 180 range
            
            return Quaternion.Angle(eyeForward.localRotation, targetTransforms[i].localRotation);
        }

        /// <summary>
        /// This carries the range result between frames. With no target it is false, which sends
        /// the eyes to rest.
        /// </summary>
        private bool inRange = true;

        /// <summary>
        /// This stops at the first eye past the range. With no eye bones it returns true.
        /// </summary>
        private bool TargetInAngularRange(float range)
        {
            var isInRange = true;
            for (var i = 0; i < eyeBones.Length; i++)
            {
                var a = GetEyeTargetAngle(i);
                if (a > range)
                {
                    isInRange = false;
                    break;
                }
            }
            return isInRange;
        }

        /// <summary>
        /// These are the last written eye rotations. Each frame lerps from them rather than from
        /// the bones' current rotations.
        /// </summary>
        private Quaternion[] eyeRotations = new Quaternion[2];

        private void OnDestroy()
        {
            // Unsubscribe from the event when this object is destroyed
            EventsManager.Unsubscribe<AvatarMovedSeatEvent>(ResetHead);
        }

        /// <summary>
        /// Drawn in play mode only: blue lines from each eye to the target, green lines along each
        /// helper's forward, and cyan lines along each eye bone's forward.
        /// </summary>
        private void OnDrawGizmos()
        {
            if (lookAtTarget != null && Application.isPlaying && showGizmos)
            {
                Gizmos.color = Color.blue;

                for (var i = 0; i < eyeBones.Length; i++)
                    Gizmos.DrawLine(eyeBones[i].position, lookAtTarget.position);

                if (targetTransforms != null)
                {
                    Gizmos.color = Color.green;
                    for (var i = 0; i < eyeBones.Length; i++)
                    {
                        Gizmos.DrawLine(targetTransforms[i].position, targetTransforms[i].position + targetTransforms[i].forward);
                    }
                }

                Gizmos.color = Color.cyan;
                for (var i = 0; i < eyeBones.Length; i++)
                    Gizmos.DrawLine(eyeBones[i].position, eyeBones[i].position + eyeBones[i].forward);
            }
        }
    }
}
