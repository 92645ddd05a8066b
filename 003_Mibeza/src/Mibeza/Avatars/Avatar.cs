/*
 * Controls one character in a scene: which animation it plays, where it sits, what it looks at,
 * what it says, and whether a user's headset rig drives its body. Clip lookup tries the
 * character's own set first, then shared fallback sets chosen by gender. Seating goes through the
 * IK solver only when VR is on and the user embodies the character; otherwise it goes through an
 * idle animation, and LateUpdate then re-pins the root. State shared across methods (stance, seat,
 * puppeting, embodiment, interjection timers) must be set up by Awake first, because nearly every
 * method reads the IK and heights it finds. Update drives the listening and thinking reactions
 * each frame.
 */
using Animancer;
using Mibeza.Animation;
using Mibeza.Utility;
using Mibeza.VR;
using RootMotion.FinalIK;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.Serialization;
using Avatar = Mibeza.Avatars.Avatar;
using CurvedUI;
using Vector2 = UnityEngine.Vector2;

namespace Mibeza.Avatars
{
    /// <summary>
    /// String commands arrive through the SetCommand override and go to Animate. The two pause
    /// callbacks implement IPausable, and only the soft pause does any work.
    /// </summary>
    public class Avatar : ScriptTarget, IPausable
    {
        [Header("Version")]
        public AvatarVersion avatarVersion;
        [Header("Animation")]
        public AvatarAnimationSet animationSet;
        public Gender gender;
        public bool isDisabled;
        /// <summary>
        /// Both values are used only in LateUpdate while sitting. The offset is added to the seat
        /// lock position, and the rotation is written to the root bone's local rotation every
        /// frame.
        /// </summary>
        public Vector3 rootPosOffset = new Vector3(0, 0, 0);
        public Quaternion rootRot = Quaternion.Euler(-90, 0, 0);

        [Header("References")]
        public SpeechBlend lipSync;
        public AnimancerComponent animancer;
        public AudioSource voiceSource;
        [HideInInspector] public PlayerIKRecorder avatarRecorder;

        /// <summary>
        /// Filled from the children in SetupComponentReferences. HeadTransform, Awake's height
        /// measurement and the seating methods all dereference it, so it must be found before they
        /// run.
        /// </summary>
        public VRIK ik { get; private set; }

        /// <summary>
        /// The child gaze target whose id is "eyes". If several match, the last one found wins. Its
        /// world height sets eyeHeight in Awake, and its local pose is the offset used to build the
        /// head anchor.
        /// </summary>
        public BSGazeTarget gazeTarget { get; private set; }

        public EyesAndHead eyesAndHead;

        public Transform HeadTransform
        {
            // Read through the IK references, so it is only valid once ik has been found.
            get { return ik.references.head; }
        }

        public Face face;

        [Header("Misc")]

        public Renderer[] embodyExclusiveRenderers;

        /// <summary>
        /// Raised at the very start of every PlaceInSeat call, before any seat checks, so it fires
        /// even when the seat passed is null.
        /// </summary>
        public event System.Action onReset;

        public AvatarSeat CurrentSeat
        {
            get { return currentSeat; }
        }

        /// <summary>
        /// Only used to fetch the current state when the requested clip is already playing.
        /// </summary>
        private const int BASE_LAYER = 0;

        private Transform leftHand;
        private Transform rightHand;
        private Transform root;
        private GameObject rendererParent;

        /// <summary>
        /// Name of the child created under each hand target while puppeting. Because it is looked
        /// up by name first, a later StartPuppeting reuses the existing anchor instead of adding
        /// another.
        /// </summary>
        private const string ATTACH_POINT = "Avatar_HandIK_Anchor";
        private const string TAG_IDLE = "idle";
        /// <summary>
        /// The same half second is used for the clip cross-fade and for the tween of the
        /// eye-and-head IK weight, so both blends finish together.
        /// </summary>
        private const float ANIMATION_TRANSITION_TIME = 0.5f;

        [TooltipAttribute("Height from bum to pelvis bone to make sure sitting on seat correctly")]
        public float seatPelvisAdjust = 0.1f;
        public Vector2 swivelOffsets = Vector2.zero;

        /// <summary>
        /// Compared by its integer value against Stand_Neutral. Lower values count as sitting and
        /// the rest as standing. It changes only through SetBodyStance.
        /// </summary>
        private Stances currentStance = Stances.Neutral;
        private bool puppeting = false;
        /// <summary>
        /// Placeholder values that Awake replaces with distances measured in world space from the
        /// rig.
        /// </summary>
        private float eyeHeight = 180;
        private float pelvisToEyeHeight = 80;

        /// <summary>
        /// Adds the standing or sitting eye height to the avatar origin. For example, a standing
        /// avatar at y 0 with eyeHeight 1.6 gives y 1.6. A sitting one uses EyeHeightWhenSitting
        /// instead.
        /// </summary>
        public Vector3 AverageHeadPosition
        {
            get
            {
                var headHeight = IsStanding ? EyeHeightWhenStanding : EyeHeightWhenSitting;
                return transform.position + Vector3.up * headHeight;
            }
        }
        
        public bool embodiedByUser { get; private set; }
        
        /// <summary>
        /// Only sets the flag and notifies listeners. Renderers, gaze targets, fingers and lip sync
        /// are left unchanged, unlike SetBodyForFirstPersonPoV.
        /// </summary>
        public void SetEmbodied(bool embodied)
        {
            embodiedByUser = embodied;
            AvatarManager.OnEmbodimentChange?.Invoke(this, embodied);
        }

        public enum EmbodyOptions
        {
            ShowBody,
            HideBody
        }

        public enum IKState
        {
            None,
            Head,
            HeadAndBody
        }

        /// <summary>
        /// Everything from here to listeningTimer is listening and thinking state. It is reset by
        /// SetListeningToUserBehaviour or SetThinkingBehaviour and advanced in Update.
        /// </summary>
        private bool listeningToUser = false;
        private bool thinking = false;
        private float userSilenceTimer = 0f;
        private float userTalkingTimer = 0f;
        private float lastInterjectionTime = 0f;

        /// <summary>
        /// Set once an interjection chance has been taken, and cleared only when the microphone
        /// picks up speech again. A single silence after speech therefore yields at most one
        /// interjection.
        /// </summary>
        private bool interjectionTriggerLatch = false;
        private const float WaitAfterSilenceForInterjection = 0.5f;
        private const float MinPeriodBetweenInterjections = 3.0f;

        /// <summary>
        /// Seconds between nods, drawn uniformly between x and y (3 to 10).
        /// </summary>
        private readonly Vector2 minMaxNodGap = new Vector2(3, 10);
        /// <summary>
        /// Zero means no nod has been scheduled yet. It is checked only when speech is first heard.
        /// </summary>
        private float nextNodTime = 0f;

        private List<AudioClip> interjections = null;
        /// <summary>
        /// Cycles through the clip list modulo its length. Listening and thinking share it, so they
        /// never repeat a clip until the list wraps.
        /// </summary>
        private int interjectionClipIndex = 0;

        private bool userSpeaking = false;

        /// <summary>
        /// Time since listening was switched on. Reactions stay silent during the first 5 seconds.
        /// </summary>
        private float listeningTimer = 0f;

        /// <summary>
        /// This method will return if the player is currently using a body language closed pose
        /// Currently this is considered as arms crossed in front of chest
        /// </summary>
        /// <returns></returns>
        public bool IsBodyLanguageClosed()
        {
            // currentPose is recalculated in Update only while puppeting and is otherwise Unknown,
            // so this returns false whenever no rig drives the avatar.
            return currentPose == BodyLanguageDetection.BodyLanguagePose.Closed;
        }

        /// <summary>
        /// The thinking delay and period below are re-drawn at random each time thinking is
        /// switched on. The values here apply only until then.
        /// </summary>
        private float thinkingTimer = 0f;
        private float minPeriodBetweenThinkingInterjections = 5;
        private float minTimeBeforeThinkingInterjection = 3;

        private AvatarSeat currentSeat = null;

        private BodyLanguageDetection.BodyLanguagePose currentPose = BodyLanguageDetection.BodyLanguagePose.Unknown;
        
        /// <summary>
        /// Stands in for full IK when VR is off. SetIK(true) sets it, and LateUpdate then copies
        /// the head target's rotation onto the head bone.
        /// </summary>
        private bool headOnlyIK = false;

        public void Update()
        {
            // Reset every frame so a pose from an earlier puppeting session does not linger after
            // StopPuppeting.
            currentPose = BodyLanguageDetection.BodyLanguagePose.Unknown;
            if( puppeting == true )
            {
                currentPose = BodyLanguageDetection.CalcBodyLanguagePose( this.transform, rightHand, leftHand );
            }

            // Both reaction updates share lastInterjectionTime and interjectionClipIndex. With
            // both active they throttle each other and advance through one common clip order.
            UpdateReactionsWhilstListening();
            UpdateReactionsWhilstThinking();
        }

        /// <summary>
        /// This works around the fact that the avatars starts a weird animation and sinks into the chair. This causes the foot to show through the seat
        /// </summary>
        public void LateUpdate()
        {
            // Runs after animation has posed the bones, so this overrides the animated root
            // rotation every frame while sitting. root is null after FixToStandingSeatUsingIK, so
            // a standing seat skips this block.
            if( IsInSittingStance == true && root != null )
            {
                if ( AppSettings.Features.VR && embodiedByUser)
                {
                    // Only in the VR embodied case, which is seated through IK: the root's first
                    // child is pinned to the seat height that PlaceInSeat stored in
                    // rootLockPosition. For example, with a height of 0.55 and a zero offset, it
                    // sits 0.55 above the avatar origin.
                    root.GetChild( 0 ).position = transform.position + rootPosOffset + rootLockPosition;
                }
                root.localRotation = rootRot;
            }

            // Only rotation is copied, not position, so without VR the head turns with the user
            // but the body stays where the animation puts it.
            if( headOnlyIK )
            {
                if( ik.solver.spine.headTarget != null )
                {
                    ik.references.head.rotation = ik.solver.spine.headTarget.rotation;
                }
            }
        }
        
        /// <summary>
        /// Replaced wholesale by LoadInterjectionClips. An empty or null list turns off all
        /// interjection speech.
        /// </summary>
        public List<AudioClip> Interjections
        {
            get => interjections;
            set => interjections = value;
        }

        /// <summary>
        /// Height above the avatar origin, set by PlaceInSeat and read by LateUpdate.
        /// </summary>
        private Vector3 rootLockPosition;

        /// <summary>
        /// The order matters. References must be found before the height measurements, which read
        /// gazeTarget and ik. root must be found before SetupRig, which walks its hierarchy.
        /// </summary>
        public void Awake()
        {
            embodiedByUser = false;
            AvatarManager.OnEmbodimentChange?.Invoke(this, false);
            SetupComponentReferences();

            // The parent of the first skinned mesh found becomes the object that SetHidden
            // switches on and off.
            rendererParent = GetComponentInChildren<SkinnedMeshRenderer>().transform.parent.gameObject;

            // height is found by looking at distance from root bone head to the eye object
            eyeHeight = gazeTarget.transform.position.y - ik.references.root.position.y;
            pelvisToEyeHeight = gazeTarget.transform.position.y - ik.references.pelvis.position.y;

            // Looked up by child name. PlaceInSeat searches for it again if it is null, because
            // standing IK seating clears it.
            root = transform.FindInChildren( "root" );
            leftHand = transform.FindInChildren( "left_hand_pivot" );
            rightHand = transform.FindInChildren( "right_hand_pivot" );

            // Fingers start under animation control. SetBodyForFirstPersonPoV hands them to the
            // user in VR.
            SetUserControlOfFingerAnimation( false );

            // The physics layers and kinematic hand bodies exist only when VR is on.
            if ( AppSettings.Features.VR )
            {
                SetupRig();
            }
        }

        private const string FREEZE = "freeze";
        private const string UNFREEZE = "unfreeze";

        /// <summary>
        /// Does nothing while the GameObject is inactive. The seat swap happens only when the
        /// current seat offers a wheelchair, and that seat's object is expected to carry a
        /// SwapWheelchair component.
        /// </summary>
        private void SetupDisabledAvatar( bool isDisabled )
        {
            if( gameObject.activeSelf == false )
            {
                return;
            }

            // Re-enabled here because puppeting in VR may have disabled the animation component.
            animancer.enabled = true;

            if( currentSeat != null && currentSeat.wheelchairAvailable )
            {
                if( isDisabled )
                {
                    currentSeat.gameObject.GetComponent<SwapWheelchair>().SwapChairForWheelchair();
                }
                else
                {
                    currentSeat.gameObject.GetComponent<SwapWheelchair>().SwapWheelchairForChair();
                }
            }
        }

        private void SetupRig()
        {
            // The whole root hierarchy goes to the rig layer first. The hand subtrees below are
            // then moved to the hands layer, so if they sit under root, the later assignment wins.
            root.gameObject.layer = LayerMask.NameToLayer( "AvatarRig" );
            foreach ( Transform child in root.GetComponentsInChildren<Transform>() )
            {
                child.gameObject.layer = LayerMask.NameToLayer( "AvatarRig" );
            }

            //make kinematic rig to drive touch interactions
            Transform target = transform.FindInChildren( "hand_l" );
            // Kinematic and without gravity, so the hand bone keeps following animation or IK
            // while still having a body for touch contacts.
            Rigidbody rigidbody = target.AddComponentIfMissing<Rigidbody>();
            rigidbody.isKinematic = true;
            rigidbody.useGravity = false;
            target.gameObject.layer = LayerMask.NameToLayer( "AvatarRig_Hands" );
            foreach ( Transform child in target.GetComponentsInChildren<Transform>() )
            {
                child.gameObject.layer = LayerMask.NameToLayer( "AvatarRig_Hands" );
            }

            // Same treatment as the left hand: a kinematic body without gravity, and the hands
            // layer for the bone and all its children.
            Component rightHandBone = transform.FindInChildren( "hand_r" );
            Rigidbody rightHandBody = rightHandBone.AddComponentIfMissing<Rigidbody>();
            rightHandBody.isKinematic = true;
            rightHandBody.useGravity = false;
            rightHandBone.gameObject.layer = LayerMask.NameToLayer( "AvatarRig_Hands" );
            foreach ( Transform child in rightHandBone.GetComponentsInChildren<Transform>() )
            {
                child.gameObject.layer = LayerMask.NameToLayer( "AvatarRig_Hands" );
            }
        }

        private void SetUserControlOfFingerAnimation( bool state )
        {
            // Each finger is switched both through its enabled flag and through ChangeState, so
            // the component's own state matches whether it is running.
            VRHandSimple[] fingers = base.GetComponentsInChildren<VRHandSimple>();
            foreach ( VRHandSimple finger in fingers )
            {
                finger.enabled = state;
                finger.gameObject.GetComponent<VRHandSimple>().ChangeState( state );
            }
        }

        /// <summary>
        /// Scales the IK root by the ratio of the user's eye height to the avatar's, clamped to 0.8
        /// to 1.2. A user at 1.5 with an avatar at 1.7 gives 0.88, and a user at 2.2 gives 1.29,
        /// clamped to 1.2.
        /// </summary>
        public void Resize( float userEyeHeight, float shoulderWidth = 0f )
        {
            if ( !AppSettings.avatarResizing )
            {
                return;
            }
            
            // Always a no-op once the global resizing flag is off. FixToSeatUsingIK turns it off
            // for seated or bed IK.
            var scale = Mathf.Clamp( userEyeHeight / eyeHeight, 0.8f, 1.2f ); // limit the amount we allow the avatar to change in size

            ik.references.root.localScale = Vector3.one * scale;

            // A zero width means only height is matched.
            if ( shoulderWidth == 0 )
            {
                return;
            }

            // Both upper arms are pushed out from their midpoint by the same factor. For example,
            // arms 0.36 apart at scale 1 asked for 0.40 gives 1.11, moving each arm from 0.18 to
            // about 0.2 from the centre.
            var shoulderVec = ik.references.rightUpperArm.position - ik.references.leftUpperArm.position;
            var centreShoulders = ik.references.leftUpperArm.position + shoulderVec * 0.5f;
            var shoulderDist = shoulderVec.magnitude;
            var scaledShoulder = ( shoulderWidth / shoulderDist ) / scale;
            var ikvec = (ik.references.rightUpperArm.position - centreShoulders);
            ik.references.rightUpperArm.position = centreShoulders + ikvec *scaledShoulder;
            ik.references.leftUpperArm.position = centreShoulders - ikvec*scaledShoulder;
        }

        /// <summary>
        /// Frees the previous seat only when the new one differs, so placing an avatar back in its
        /// own seat keeps that seat occupied. A null seat still clears currentSeat and frees the
        /// old one before the error is logged.
        /// </summary>
        public void PlaceInSeat( AvatarSeat seat )
        {
            onReset?.Invoke();

            if ( currentSeat != seat && currentSeat != null )
            {
                currentSeat.Occupied = false;
            }

            currentSeat = seat;

            // Found again because standing IK seating sets root to null and LateUpdate needs it
            // for later sitting.
            if ( !root )
            {
                root = transform.FindInChildren( "root" );
            }

            if ( seat != null )
            {
                Transform t = seat.transform;

                transform.position = t.position;
                transform.rotation = t.rotation;

                // Seat height for this avatar plus the pelvis adjustment. For example, 0.45 + 0.1
                // = 0.55, which LateUpdate uses when the user embodies the avatar in VR.
                rootLockPosition = Vector3.up * (seat.GetHeightFor( this ) + seatPelvisAdjust);
                
                
                seat.Occupied = true;

                // IK seating is chosen only when the user embodies this avatar in VR. In every
                // other case an idle animation places it.
                if ( AppSettings.Features.VR && embodiedByUser)
                {
                    FixToSeatUsingIK( seat );
                }
                else
                {
                    FixToSeatUsingAnimation( seat );
                }

                // Sent only after a real seat has been taken, so listeners never see a null seat.
                EventsManager.Broadcast(new AvatarMovedSeatEvent(){ avatar = this, seat = seat });
            }
            else
            {
                Debug.LogError( "Tried to place " + gameObject.name + " in none existant seat" );
            }
        }

        /// <summary>
        /// Clearing root stops LateUpdate from pinning the root while standing. With leg and pelvis
        /// weights at zero, the legs are not pinned. The minimum head height comes from the active
        /// rig's eye height.
        /// </summary>
        private void FixToStandingSeatUsingIK()
        {
            //Update in case was set to animation
            root = null;

            ik.solver.rightLeg.positionWeight = 0f;
            ik.solver.rightLeg.rotationWeight = 0f;
            ik.solver.leftLeg.positionWeight = 0f;
            ik.solver.leftLeg.rotationWeight = 0f;

            // A world-space y taken once from the active rig at placement time. It is not updated
            // afterwards.
            ik.solver.spine.minHeadHeight = PlayerRigManager.Instance.ActiveRig.EyeTransform.position.y;
            ik.solver.spine.pelvisPositionWeight = 0f;
            ik.solver.spine.pelvisRotationWeight = 0f;
            ik.solver.spine.maxRootAngle = 180;

            ik.solver.leftArm.bendGoalWeight = 0.15f;
            ik.solver.rightArm.bendGoalWeight = 0.15f;

            ik.enabled = true;
        }

        /// <summary>
        /// Aligns the IK transform with the avatar and zeroes the animation object's local offset,
        /// so the clip plays from the seat origin. The idle clip is then picked by seat type, IK is
        /// switched off so animation alone poses the body, and the wheelchair state is applied
        /// last.
        /// </summary>
        private void FixToSeatUsingAnimation( AvatarSeat seat )
        {
            var ikTransform = ik.transform;
            ikTransform.position = transform.position;
            ikTransform.rotation = transform.rotation;

            var animancerTransform = animancer.transform;
            animancerTransform.localPosition = Vector3.zero;
            animancerTransform.localRotation = Quaternion.identity;

            // Standing seats get a standing idle, bed seats a lying idle, and every other seat a
            // sitting idle. Each clip is looked up through the fallback sets.
            if ( seat.standingSeat )
            {
                var avatarAnimation = FindAnimationWithFallback( TAG_IDLE, Stances.Stand_Neutral );
                if ( avatarAnimation != null )
                {
                    Animate( avatarAnimation, true );
                }
            }
            else if ( seat.bedSeat )
            {
                var avatarAnimation = FindAnimationWithFallback( TAG_IDLE, Stances.Lay_Neutral );
                if ( avatarAnimation != null )
                {
                    Animate( avatarAnimation, true );
                }

                // Raises the avatar by the seat height minus the seat's local y. For example,
                // seatHeight 0.6 with a local y of 0.2 puts it 0.4 above the seat's position.
                var seatTransform = seat.transform;
                transform.position = seat.transform.position + Vector3.up*(seat.seatHeight - seatTransform.localPosition.y);
            }
            else
            {
                var avatarAnimation = FindAnimationWithFallback( TAG_IDLE, Stances.Neutral );
                if ( avatarAnimation != null )
                {
                    Animate( avatarAnimation, true );
                }
            }

            ik.enabled = false;

            // Called after the idle clip starts, so the wheelchair swap and the animation
            // re-enable follow the new pose.
            SetupDisabledAvatar( isDisabled );
        }

        /// <summary>
        /// Standing seats are passed to the standing routine. Otherwise global resizing is turned
        /// off. With upperOnly false, pelvis and legs are pinned to the seat's targets. With
        /// upperOnly true, an idle clip drives the legs and the leg IK weights are zeroed. Elbow
        /// goals are applied in both cases.
        /// </summary>
        public void FixToSeatUsingIK( AvatarSeat seat, bool upperOnly = false )
        {
            if( seat.standingSeat )
            {
                FixToStandingSeatUsingIK();
                return;
            }

            AppSettings.avatarResizing = false;
            var ikTransform = ik.transform;
            ikTransform.position = transform.position;
            ikTransform.rotation = transform.rotation;

            // The low minimum head height lets the IK pose the head below its usual floor, for
            // example when lying on a bed.
            ik.solver.spine.minHeadHeight = 0.8f; // #HACK - this is needed to get IK working on bed etc where the avatar is lower than the minumnt y on the ik
            ik.solver.spine.maxRootAngle = 180;
            ik.solver.spine.pelvisPositionWeight = 1f;

            if ( !upperOnly )
            {
                ik.solver.spine.pelvisTarget = seat.pelvisTarget;
                ik.solver.spine.pelvisRotationWeight = 0f;

                ik.solver.leftArm.shoulderTwistWeight = 0f;
                ik.solver.rightArm.shoulderTwistWeight = 0f;

                ik.solver.leftLeg.target = seat.leftLegTarget;
                ik.solver.leftLeg.positionWeight = 1f;

                ik.solver.rightLeg.target = seat.rightLegTarget;
                ik.solver.rightLeg.positionWeight = 1f;

                ik.solver.rightLeg.bendToTargetWeight = 1f;
                ik.solver.leftLeg.bendToTargetWeight = 1f;

                // Bend goals are optional on a seat. Without one, the knee bend comes only from
                // the target and the swivel offsets.
                if ( seat.rightLegBendGoal )
                {
                    ik.solver.rightLeg.bendGoal = seat.rightLegBendGoal;
                    ik.solver.rightLeg.bendGoalWeight = 1f;
                }

                if ( seat.leftLegBendGoal )
                {
                    ik.solver.leftLeg.bendGoal = seat.leftLegBendGoal;
                    ik.solver.leftLeg.bendGoalWeight = 1f;
                }

                ik.solver.leftLeg.swivelOffset = swivelOffsets.x;
                ik.solver.rightLeg.swivelOffset = swivelOffsets.y;
            }
            else
            {
                var avatarAnimation = FindAnimationWithFallback( TAG_IDLE, Stances.Neutral );
                if ( avatarAnimation != null )
                {
                    Animate( avatarAnimation, true );
                }

                ik.solver.rightLeg.positionWeight = 0f;
                ik.solver.rightLeg.rotationWeight = 0f;
                ik.solver.leftLeg.positionWeight = 0f;
                ik.solver.leftLeg.rotationWeight = 0f;
            }

            // Elbow pull is stronger on V05 avatars (0.3) than on others (0.15).
            if ( seat.rightElbowGoal )
            {
                ik.solver.rightArm.bendGoal = seat.rightElbowGoal;
                ik.solver.rightArm.bendGoalWeight = avatarVersion == AvatarVersion.V05 ? 0.3f : 0.15f;
            }

            if ( seat.leftElbowGoal )
            {
                ik.solver.leftArm.bendGoal = seat.leftElbowGoal;
                ik.solver.leftArm.bendGoalWeight = avatarVersion == AvatarVersion.V05 ? 0.3f : 0.15f;
            }

            ik.enabled = true;
        }

        public bool Placed => currentSeat != null;

        /// <summary>
        /// Seat height for this avatar plus pelvis-to-eye height plus the pelvis adjustment. For
        /// example, 0.45 + 0.75 + 0.1 = 1.3. Without a seat it uses the default seat height and
        /// logs a warning on every read.
        /// </summary>
        public float EyeHeightWhenSitting
        {
            get
            {
                if ( !currentSeat )
                {
                    Debug.LogWarning( "The avatar " + gameObject.name + " isn't currently sitting falling back to default seat height" );
                    return AvatarSeat.DefaultSeatHeight + pelvisToEyeHeight + seatPelvisAdjust;
                }

                return currentSeat.GetHeightFor( this ) + pelvisToEyeHeight + seatPelvisAdjust;
            }
        }

        /// <summary>
        /// Turning embodiment on hides the body only when hideBody is set. Turning it off always
        /// shows the body again. Gaze targets go off while embodied, in VR the fingers pass to the
        /// user, and lip sync switches to the microphone.
        /// </summary>
        public void SetBodyForFirstPersonPoV(bool state, bool hideBody = false)
        {
            embodiedByUser = state;
            AvatarManager.OnEmbodimentChange?.Invoke(this, state);

            if ( hideBody || !state )
            {
                animancer.gameObject.SetActive( !state );
            }

            SetExclusiveRenderState( state );
            SetGazeTargetState( !state );

            if ( AppSettings.Features.VR )
            {
                SetUserControlOfFingerAnimation( state );
            }

            // Lip sync follows the user's voice while embodied and the avatar's own voice
            // otherwise.
            lipSync.inputSource = state ? SpeechBlend.InputSource.Microphone : SpeechBlend.InputSource.AudioSource;
        }

        /// <summary>
        /// Null entries are skipped. The listed renderers move to the first-person layer while
        /// embodied and back to the avatar layer otherwise.
        /// </summary>
        private void SetExclusiveRenderState( bool state )
        {
            for ( var i = 0; i < embodyExclusiveRenderers.Length; i++ )
            {
                if ( embodyExclusiveRenderers[i] != null )
                {
                    embodyExclusiveRenderers[i].gameObject.layer = state
                        ? LayerMask.NameToLayer( "AvatarFP" )
                        : LayerMask.NameToLayer( "Avatar" );
                }
            }
        }
        
        /// <summary>
        /// Temporarily flips the hierarchy so the parent hangs under tSource, then moves tSource
        /// onto tTarget and reads where that carries the parent. That gives the pose the parent
        /// needs for tSource to land on the target. tSource's pose is restored unless
        /// applyToTransform is set, and the original nesting is always rebuilt. tSource must have a
        /// parent.
        /// </summary>
        private void MatchTransformsViaParent( Transform tSource, Transform tTarget, out Vector3 pos, out Quaternion rot, bool applyToTransform = false )
        {
            var p = tSource.parent.parent;
            var p1 = tSource.position;
            var r1 = tSource.rotation;
            var pSource = tSource.parent;
            // The child must be detached before the parent is reparented under it, or Unity would
            // reject the circular parenting.
            tSource.parent = null;
            pSource.parent = tSource;
            tSource.position = tTarget.position;
            tSource.rotation = tTarget.rotation;
            pos = pSource.position;
            rot = pSource.rotation;
            if ( !applyToTransform )
            {
                tSource.position = p1;
                tSource.rotation = r1;
            }

            // Rebuilt in reverse order: break the temporary link, put the child back under its
            // parent, then put the parent back under the grandparent.
            pSource.parent = null;
            tSource.parent = pSource;
            pSource.parent = p;
        }
        
        /// <summary>
        /// Props are looked up by this GameObject's name, so avatars that share a name share the
        /// same props.
        /// </summary>
        public void OnDisable()
        {
            // hack to hide things when the avatar is hidden
            // this may need fixing, for instance what happens if an avatar is 
            // disabled, but another avatar is still using the prop
            EnvironmentManager.Instance?.ShowHidePropsBelongingTo(name, false);
        }

        public override void OnEnable()
        {
            EnvironmentManager.Instance?.ShowHidePropsBelongingTo(name, true);
        }

        /// <summary>
        /// Frees the seat so other avatars can be placed in it, then removes this avatar's props by
        /// name.
        /// </summary>
        public override void OnDestroy()
        {
            if( currentSeat != null )
            {
                currentSeat.Occupied = false;
            }

            EnvironmentManager.Instance?.RemovePropsBelongingTo(name);
        }

        /// <summary>
        /// Forwards the rig's eye target and hand rigidbody transforms.
        /// </summary>
        public void StartPuppeting( PlayerRig rig )
        {
            StartPuppeting( rig.eyeTarget, rig.leftHandRigidbody, rig.rightHandRigidbody );
        }

        /// <summary>
        /// Each non-null hand target gets an anchor child, reused if one already exists. The anchor
        /// is placed where the hand pivot's parent must sit for the pivot to match the controller.
        /// A null hand target leaves that arm's IK weight at 0. The head target comes from
        /// CalculateHeadAnchor.
        /// </summary>
        public void StartPuppeting( Transform eyeTarget, Transform leftHandTarget, Transform rightHandTarget )
        {
            puppeting = true;
            Transform leftHandIKAnchor = leftHandTarget != null ? leftHandTarget.Find( ATTACH_POINT ) : null;
            if( leftHandIKAnchor == null && leftHandTarget != null )
            {
                leftHandIKAnchor = new GameObject( ATTACH_POINT ).transform;
                leftHandIKAnchor.parent = leftHandTarget;
            }
            Transform rightHandIKAnchor = rightHandTarget != null ? rightHandTarget.Find( ATTACH_POINT ) : null;
            if ( rightHandIKAnchor == null && rightHandTarget != null )
            {
                rightHandIKAnchor = new GameObject( ATTACH_POINT ).transform;
                rightHandIKAnchor.parent = rightHandTarget;
            }
            Vector3 position = Vector3.zero;
            Quaternion rotation = Quaternion.identity;
            // position and rotation are reused between the two hands. Each block overwrites them
            // before reading them.
            if( leftHandIKAnchor != null )
            {
                MatchTransformsViaParent( leftHand, leftHandTarget, out position, out rotation );
                leftHandIKAnchor.position = position;
                leftHandIKAnchor.rotation = rotation;
            }
            if ( rightHandIKAnchor != null )
            {
                MatchTransformsViaParent( rightHand, rightHandTarget, out position, out rotation );
                rightHandIKAnchor.position = position;
                rightHandIKAnchor.rotation = rotation;
            }
            
            VRIK ik = GetComponent<VRIK>();
            ik.solver.spine.headTarget = CalculateHeadAnchor( eyeTarget );
            ik.solver.leftArm.target = leftHandIKAnchor;
            ik.solver.rightArm.target = rightHandIKAnchor;
            ik.solver.leftArm.positionWeight = leftHandIKAnchor == null ? 0f : 1f;
            ik.solver.rightArm.positionWeight = rightHandIKAnchor == null ? 0f : 1f;
            // In VR this enables the solver. Without VR it turns on the rotation-only head follow
            // instead.
            SetIK(true);


            // In VR the animation is stopped and disabled so IK alone poses the body. Without VR,
            // animation keeps running under the head override.
            if ( AppSettings.Features.VR )
            {
                // #HACK
                // moved after managers esp ik since we broke emotion stuff by assuming order of execution in managers
                animancer.Stop();
                animancer.enabled = false;
            }
        }

        /// <summary>
        /// Turns IK off and re-enables animation without starting a clip. The IK targets stay
        /// assigned for the next StartPuppeting.
        /// </summary>
        public void StopPuppeting()
        {
            puppeting = false;
            SetIK( false );
            animancer.enabled = true;
        }

        public float EyeHeightWhenStanding
        {
            get
            {
                return eyeHeight;
            }
        }

        /// <summary>
        /// Exactly the opposite of IsInSittingStance, so any stance counts as either standing or
        /// sitting, never both.
        /// </summary>
        public bool IsStanding
        {
            get
            {
                return (int)currentStance >= (int)Stances.Stand_Neutral;
            }
        }

        /// <summary>
        /// Without VR the solver is kept off whatever the state, and only the head rotation copy in
        /// LateUpdate is switched.
        /// </summary>
        public void SetIK( bool state )
        {
            if ( AppSettings.Features.VR )
            {
                ik.enabled = state;
            }
            else
            {
                ik.enabled = false;
                headOnlyIK = state;
            }
        }

        /// <summary>
        /// Does nothing if no face component was found.
        /// </summary>
        public void SetEmotionTo( Emotions emotion )
        {
            if( face )
            {
                face.SetEmotion( emotion );
            }
        }

        private bool IsInSittingStance
        {
            get
            {
                return (int)currentStance < (int)Stances.Stand_Neutral;
            }
        }

        /// <summary>
        /// Only records the stance. The next clip lookups and LateUpdate's root pinning use it, but
        /// no animation is started here.
        /// </summary>
        public void SetBodyStance( Stances stance )
        {
            // NoChange is ignored, so the current stance is kept.
            if( stance != Stances.NoChange )
            {
                currentStance = stance;
            }
        }

        public void SetToWaitAnimation()
        {
            // Passing a null avatar clears the gaze target.
            LookAt( ( Avatar )null );
            Animate( AvatarAnimation.Wait, false );
            SetupDisabledAvatar( isDisabled );

        }

        public void SetToIdleAnimation()
        {
            Animate( AvatarAnimation.Idle, false );
            SetupDisabledAvatar( isDisabled );
        }

        public override void SetCommand( string animationCommand )
        {
            Animate( animationCommand );
        }

        /// <summary>
        /// Ignored while the user embodies the avatar in VR. Any command containing "freeze" sets
        /// the freeze state, so "freeze" freezes and "unfreeze" unfreezes. Otherwise IK is switched
        /// off and the clip is looked up for the current stance.
        /// </summary>
        public void Animate( string animation, bool findExactMatch = false )
        {
            if ( AppSettings.Features.VR && embodiedByUser )
            {
                return;
            }

            if( animation.Contains( FREEZE ) )
            {
                SetFreezeState( animation == "freeze" );
                return;
            }

            ik.enabled = false;

            var anim = FindAnimationWithFallback( animation, currentStance, findExactMatch);
            // If no clip matches, the idle for the current stance is used. The command is then
            // also tried as a seat move, so "sit_chair2" with no such clip moves the avatar to the
            // seat named "chair2".
            if( anim == null )
            {
                anim = FindAnimationWithFallback( TAG_IDLE, currentStance, findExactMatch );
                MoveSeat(animation);
            }

            if (anim != null)
            {
                // Clips marked idle start at a random time, so several avatars idling together do
                // not move in step.
                Animate(anim, anim.idle);
            }
        }

        /// <summary>
        /// This method will see if the global avatar animation sets have an animation that matches the
        /// input, taking into account avatar genders as sometimes for the tutorial gender specific contenet
        /// has been authored to a different gender. For example the female tutorial manager might be walking the user through
        /// the male chair and its animations
        /// This first tires animations from the same gender as the avatar, if these fail it tries the opposite gender
        /// from the male avatar set
        /// </summary>
        /// <param name="animation"> The animation to search for</param>
        /// <param name="stance"> Stance avatar is in as this affects animations played</param>
        /// <param name="findExactMatch"> if true will require a stong tag match, otherwaise will try to find closest match</param>
        /// <returns> The animation or null if none found</returns>
        private AvatarAnimation TryFallbackAnimationSets( string animation, Stances stance, bool findExactMatch )
        {
            // With no animation manager present there are no shared sets, and the lookup fails
            // with null.
            var animationManager = Utility.Singleton<AnimationManager>.Instance;
            if ( animationManager == null )
            {
                return null;
            }

            AvatarAnimationSet animationSet = null;

            // Search order by gender. Female tries the female set, then the male set. Male tries
            // the male set, then the female set. Other tries the female set, then the male set,
            // and nothing further. Each step runs only if the earlier one found nothing.
            switch ( gender )
            {
                case Gender.Female:
                    animationSet = animationManager.femaleFallbackSet;
                    break;
                case Gender.Male:
                    animationSet = animationManager.maleFallbackSet;
                    break;
                case Gender.Other:
                    animationSet = animationManager.femaleFallbackSet;
                    break;
            }

            // first attempt to find animation from right sex
            // i.e. female avatar using female set
            if ( animationSet != null )
            {
                var result = animationSet.FindAnimation( animation, stance, findExactMatch );
                if ( result != null )
                {
                    return result;
                }
            }

            //if not one avatars from gender other use the male sex animations
            // i.e. male or other avatar using male animation set
            if ( gender == Gender.Other && animationManager.maleFallbackSet != null )
            {
                var result = animationManager.maleFallbackSet.FindAnimation( animation, stance, findExactMatch );
                if ( result != null )
                {
                    return result;
                }
            }

            //last attempt is to try a different gender
            //i.e. female avatar using male animations or male using female anims
            AvatarAnimationSet animationSetOfOpposingSex = null;

            // Other has no entry here, so for Other this step is skipped.
            switch ( gender )
            {
                case Gender.Female:
                    animationSetOfOpposingSex = animationManager.maleFallbackSet;
                    break;
                case Gender.Male:
                    animationSetOfOpposingSex = animationManager.femaleFallbackSet;
                    break;
            }

            if ( animationSetOfOpposingSex != null )
            {
                return animationSetOfOpposingSex.FindAnimation( animation, stance, findExactMatch );
            }

            return null;
        }

        /// <summary>
        /// If the clip is already playing, the current state on the base layer is resumed without a
        /// restart, cross-fade or IK tween. Otherwise the eye-and-head IK weight is tweened to the
        /// clip's strength while the clip cross-fades in. Non-looping clips return to idle when
        /// they end.
        /// </summary>
        public void Animate( AvatarAnimation animation, bool randomiseStartTime )
        {
            if ( animation == null || animation.clip == null )
            {
                Debug.LogWarning( "Avatar " + name + ": Cannot animate with null animation or clip" );
                return;
            }

            animancer.enabled = true;

            AnimancerState animState;

            if ( animancer.IsPlayingClip( animation.clip ) )
            {
                animState = animancer.Layers[BASE_LAYER].CurrentState;
                animState.IsPlaying = true;
            }
            else
            {
                DOTween.To( () => eyesAndHead.IKWeightScale,
                    x => eyesAndHead.IKWeightScale = x,
                    animation.IKStrength, ANIMATION_TRANSITION_TIME );

                animState = animancer.Play( animation.clip, ANIMATION_TRANSITION_TIME );

                if ( randomiseStartTime )
                {
                    // Random start anywhere in the clip's length.
                    animState.Time = UnityEngine.Random.Range( 0f, animation.clip.length );
                }
            }

            if ( !animation.clip.isLooping )
            {
                // Only one end callback is kept, so this replaces any earlier one on the same
                // state.
                animState.Events.OnEnd = OnAnimationEnd;
            }
        }

        /// <summary>
        /// This methods tries to find an animation with a given name and stance, first try the local one on the avatar
        /// setting of the players, if this fails it will try the global animations sets in the animation manager.
        /// the extra point for the global sets is that they are set on the animation manager so people don't need to remember to assign
        /// them so can essentially be considered a fallback set.
        /// It will also take account of varying genders in these sets as some authored content is gender specific, for instance
        /// if the tutorial avatar guide is female and gets up to demo the male chair the animations she will use to do so are male
        /// This method is similar to that in the animation manager but returns an avatar animation rather that an animation clip
        /// </summary>
        /// <param name="animationName"> tag to search for</param>
        /// <param name="stance">current avatar stance</param>
        /// <param name="exactMatch"> if true will look for exact tag match, otherwise tries for something close enough</param>
        /// <returns></returns>
        private AvatarAnimation FindAnimationWithFallback( string animationName, Stances stance, bool exactMatch = false )
        {
            // The avatar's own set is tried first. A missing set is skipped and the shared gender
            // sets are tried.
            var avatarAnim = animationSet?.FindAnimation(animationName, stance, exactMatch);
            if (avatarAnim != null)
            {
                return avatarAnim;
            }

            return TryFallbackAnimationSets( animationName, stance, exactMatch );
        }

        /// <summary>
        /// Hiding works by deactivating the renderer parent found in Awake.
        /// </summary>
        public void SetHidden( bool state )
        {
            rendererParent.SetActive( !state );
        }

        /// <summary>
        /// A speed of 0 pauses every animation layer, and unfreezing sets each layer back to
        /// exactly 1. Blinking stops for as long as the freeze lasts.
        /// </summary>
        public void SetFreezeState( bool freeze )
        {
            face.blinkingEnabled = !freeze;
            foreach ( var animLayer in animancer.Layers )
            {
                if ( animLayer != null )
                    animLayer.Speed = freeze ? 0 : 1;
            }
        }

        public void Say( AudioClip clip )
        {
            // A null clip stops any current speech and turns off lip sync.
            if ( clip == null )
            {
                lipSync.lipsyncActive = false;
                voiceSource.clip = null;
                voiceSource.Stop();
                return;
            }

            lipSync.lipsyncActive = true;
            voiceSource.clip = clip;
            voiceSource.Play();
        }

        /// <summary>
        /// The seat name is the second part of the command when split on underscores. For example,
        /// "stand_sofa_left" gives "sofa". Commands without an underscore, or naming no known seat,
        /// leave the avatar where it is.
        /// </summary>
        public void MoveSeat( string animationCommand )
        {
            if ( !animationCommand.Contains( "_" ) )
            {
                return;
            }

            if ( EnvironmentManager.Instance.GetSeat( animationCommand.Split( "_" )[1], "" ) == null )
            {
                return;
            }

            PlaceInSeat( EnvironmentManager.Instance.GetSeat( animationCommand.Split( "_" )[1], "" ) );
        }

        /// <summary>
        /// A non-null target is assigned directly, and null clears the target through the
        /// LookAtTarget property.
        /// </summary>
        public void LookAt( Transform target )
        {
            if ( target != null )
            {
                eyesAndHead.lookAtTarget = target.transform;
            }
            else
            {
                eyesAndHead.LookAtTarget = null;
            }
        }

        /// <summary>
        /// A null avatar clears the gaze. While puppeted in VR, gaze requests are ignored. If the
        /// target is the avatar the user currently sees through in VR, the gaze goes to the rig's
        /// eye target instead. Otherwise it goes to the target's "eyes" gaze target.
        /// </summary>
        public void LookAt( Avatar avatar )
        {
            if ( avatar == null )
            {
                LookAt( ( Transform )null );
                return;
            }

            if( puppeting && AppSettings.Features.VR)
            {
                return;
            }

            if ( PlayerRigManager.Instance?.ActiveRig.CurrentPoVAvatar == avatar && AppSettings.Features.VR )
            {
                LookAt( PlayerRigManager.Instance.ActiveRig.eyeTarget );
                return;
            }

            LookAt( avatar.gazeTarget.transform );
        }

        /// <summary>
        /// Plays the idle for the current stance from its start, with the same IK weight tween and
        /// cross-fade as Animate. No end callback is set on the idle.
        /// </summary>
        private void OnAnimationEnd()
        {
            var avatarAnimation = FindAnimationWithFallback( TAG_IDLE, currentStance );
            if ( avatarAnimation != null )
            {
                DOTween.To( () => eyesAndHead.IKWeightScale,
                    x => eyesAndHead.IKWeightScale = x,
                    avatarAnimation.IKStrength, ANIMATION_TRANSITION_TIME );
                animancer.Play( avatarAnimation.clip, ANIMATION_TRANSITION_TIME );
            }
        }

        /// <summary>
        /// Includes the "eyes" target, so while embodied the avatar's own gaze target is off too.
        /// </summary>
        private void SetGazeTargetState( bool state )
        {
            BSGazeTarget[] gt = gameObject.GetComponentsInChildren<BSGazeTarget>();
            foreach ( BSGazeTarget gaze in gt )
            {
                gaze.enabled = state;
            }
        }

        /// <summary>
        /// Each reference is filled only if it is still empty, so values set in the inspector take
        /// precedence over the child search.
        /// </summary>
        private void SetupComponentReferences()
        {
            if ( !face )
            {
                face = GetComponentInChildren<Face>();
            }

            if ( !eyesAndHead )
            {
                eyesAndHead = GetComponentInChildren<EyesAndHead>();
            }

            if ( !voiceSource )
            {
                voiceSource = GetComponentInChildren<AudioSource>();
            }

            if ( !animancer )
            {
                animancer = GetComponentInChildren<AnimancerComponent>();
            }

            if ( !lipSync )
            {
                lipSync = GetComponentInChildren<SpeechBlend>();
            }

            if ( !ik )
            {
                ik = GetComponentInChildren<VRIK>();
            }

            if ( avatarRecorder == null )
            {
                avatarRecorder = GetComponentInChildren<PlayerIKRecorder>();
            }

            if ( !gazeTarget )
            {
                var targets = GetComponentsInChildren<BSGazeTarget>();

                foreach ( var bsGazeTarget in targets )
                {
                    if ( bsGazeTarget.id == "eyes" )
                    {
                        gazeTarget = bsGazeTarget;
                    }
                }
            }
        }

        /// <summary>
        /// Multiplies component by component. For example, (0, 0.1, 0.05) times (2, 2, 2) gives (0,
        /// 0.2, 0.1).
        /// </summary>
        private Vector3 Multiply( Vector3 a, Vector3 b )
        {
            return new Vector3( a.x * b.x, a.y * b.y, a.z * b.z );
        }

        /// <summary>
        /// Reuses one scene-wide object named "headAnchor", found by name, or creates it with a
        /// constraint component. It is posed under the eye target so the avatar's eyes line up with
        /// the target, then detached and attached through the constraint. V05 avatars also get the
        /// constraint's V05 movement limit.
        /// </summary>
        private Transform CalculateHeadAnchor( Transform eyeTarget )
        {
            var headAnchor = GameObject.Find( "headAnchor" )?.transform;

            if ( !headAnchor )
            {
                var go = new GameObject();
                var c = go.AddComponent<ConstrainedChildTransform>();
                go.name = "headAnchor";
                headAnchor = go.transform;
            }

            // Attach the headAnchor object to the the target (i.e. rig eye target)
            headAnchor.parent = eyeTarget;

            var invRotation = Quaternion.Inverse( gazeTarget.transform.localRotation );
            // The offset is the eye target's local position, inverted and rotated back. For
            // example, eyes at (0, 0.1, 0.08) with unit scale and no rotation put the head 0.1
            // below and 0.08 behind the eye target.
            headAnchor.localPosition = invRotation * -gazeTarget.transform.localPosition;

            // here we compensate for the avatar scale.
            headAnchor.localPosition = invRotation * -Multiply( gazeTarget.transform.localPosition, gazeTarget.transform.lossyScale );
            headAnchor.localRotation = invRotation;

            // http://answers.unity.com/answers/1418689/view.html
            var constrainHeadAnchorOntoEyeTarget = headAnchor.GetComponent<ConstrainedChildTransform>();

            // Setting the parent to null keeps the world pose computed while parented, so the
            // constraint starts from that offset.
            headAnchor.parent = null;

            //attach onto the target which is the camera rig
            constrainHeadAnchorOntoEyeTarget.Attach( eyeTarget );

            if ( avatarVersion == AvatarVersion.V05 )
            {
                constrainHeadAnchorOntoEyeTarget.SetMaxMovementV05();
            }

            return headAnchor;
        }

        /// <summary>
        /// Turning listening on or off resets every timer and the latch. With lastInterjectionTime
        /// at 0, the 3 second gap is normally met as soon as the 5 second warm-up ends.
        /// </summary>
        public void SetListeningToUserBehaviour( bool onOff )
        {
            listeningToUser = onOff;
            userSilenceTimer = 0f;
            userTalkingTimer = 0f;
            listeningTimer = 0f;
            userSpeaking = false;
            lastInterjectionTime = 0f;
            interjectionTriggerLatch = false;
        }

        /// <summary>
        /// The first thinking interjection comes after a random 2 to 5 seconds, and later ones are
        /// spaced a random 3 to 7 seconds apart.
        /// </summary>
        public void SetThinkingBehaviour( bool onOff )
        {
            thinking = onOff;
            thinkingTimer = 0f;
            lastInterjectionTime = 0f;

            if ( onOff )
            {
                // bit random here to make the responses a little less predictable
                minTimeBeforeThinkingInterjection = UnityEngine.Random.Range( 2f, 5f );
                minPeriodBetweenThinkingInterjections = UnityEngine.Random.Range( MinPeriodBetweenInterjections, 7 );
            }
        }

        public void LoadInterjectionClips( List<RecordingData.InterjectionAudioData> interjectionData )
        {
            var currentLangCode = AppSettings.CurrentLanguageCode;

            var currentLanguageInterjectionAudioData = new List<AudioClip>();
            // Clips are kept only if they match the current language and their names contain this
            // avatar's name, case-insensitively. With no match, the list ends up empty and no
            // interjections are spoken.
            var avatarName = name.ToUpper();
            foreach ( var data in interjectionData )
            {
                if ( data.languageCode == currentLangCode )
                {
                    foreach ( var clip in data.audioClips )
                    {
                        //filter on the avatar name as data.interjectionAudioClips contains all interjections in the scene and assume anything containing the avatar name belongs to this one
                        if ( clip.name.ToUpper().Contains( avatarName.ToUpper() ) )
                        {
                            currentLanguageInterjectionAudioData.Add( clip );
                        }
                    }
                }
            }

            // Shuffled once per load, then played in that order through the shared index.
            ListUtils.Shuffle( currentLanguageInterjectionAudioData );
            Interjections = currentLanguageInterjectionAudioData;
        }

        /// <summary>
        /// Special behaviour here to simulate the bot interjecting to let the player know it is listening
        /// it will nod in response to the users voice, when the user stops talking for a period of time it
        /// will triggouter a interjection clip load from a random list.
        /// </summary>
        private void UpdateReactionsWhilstListening()
        {
            // Does nothing when not listening. The timers advance only while it is on.
            if ( !listeningToUser )
            {
                return;
            }

            // The first 5 seconds after listening starts are ignored completely.
            listeningTimer += Time.deltaTime;
            if ( listeningTimer < 5f )
            {
                return;
            }

            // Silence adds to the silence timer. Speech adds to the talking timer, resets the
            // silence timer, schedules a first nod and clears the latch.
            if ( BSMicrophone.Instance.NoSignalDetected )
            {
                userSilenceTimer += Time.deltaTime;
            }
            else
            {
                userTalkingTimer += Time.deltaTime;
                userSilenceTimer = 0f;

                userSpeaking = true;

                if ( nextNodTime == 0 )
                {
                    nextNodTime = Time.time + Random.Range( minMaxNodGap.x, minMaxNodGap.y );
                }

                interjectionTriggerLatch = false;
            }

            // Fires once the user has spoken at some point, the latch is clear, more than 3
            // seconds have passed since the last interjection, and more than 0.5 seconds of
            // silence have built up. For example, speech that stops at t=20 can trigger at t=20.5.
            if ( !interjectionTriggerLatch && userTalkingTimer > 0f && ( Time.time - lastInterjectionTime ) > MinPeriodBetweenInterjections && userSilenceTimer > WaitAfterSilenceForInterjection )
            {
                // The chance is used up even when nothing is said, either because there are no
                // clips or because the user is not looking at this avatar. The latch and timestamp
                // below are set either way.
                if ( interjections != null && interjections.Count > 0 )
                {
                    //check the avatar is currently look at for them to do it
                    if ( AvatarManager.Instance.GetLookedAtAvatar() == this )
                    {
                        //because we are doing it from the start and there is a fair bit of silence at the start its works well
                        Say( interjections[interjectionClipIndex] );
                        interjectionClipIndex = ( interjectionClipIndex + 1 ) % interjections.Count;
                    }
                }

                interjectionTriggerLatch = true;
                lastInterjectionTime = Time.time;
            }

            // userSpeaking is only reset by SetListeningToUserBehaviour. Once the user has spoken,
            // nods keep recurring at 3 to 10 second gaps. Before that, the nod time keeps being
            // pushed ahead.
            if ( userSpeaking )
            {
                if ( Time.time > nextNodTime )
                {
                    Animate( AvatarAnimation.Nod, true );
                    nextNodTime = Time.time + Random.Range( minMaxNodGap.x, minMaxNodGap.y );
                }
            }
            else
            {
                nextNodTime = Time.time + Random.Range( minMaxNodGap.x, minMaxNodGap.y );
            }
        }

        /// <summary>
        /// Special behaviour to simulate the bot listening and thinking about the user
        /// </summary>
        private void UpdateReactionsWhilstThinking()
        {
            // Unlike listening, thinking needs neither a microphone signal nor the user's gaze,
            // and uses no latch. It interjects whenever the random period has passed.
            if ( !thinking )
            {
                return;
            }

            thinkingTimer += Time.deltaTime;

            if ( thinkingTimer < minTimeBeforeThinkingInterjection )
                return;

            // thinkingTimer is already at least the minimum delay here, so only the gap since the
            // last interjection decides.
            if ( thinkingTimer > 0f && ( Time.time - lastInterjectionTime ) > minPeriodBetweenThinkingInterjections )
            {
                if ( interjections != null && interjections.Count > 0 )
                {
                    Say( interjections[interjectionClipIndex] );
                    interjectionClipIndex = ( interjectionClipIndex + 1 ) % interjections.Count;
                }

                lastInterjectionTime = Time.time;
            }
        }

        /// <summary>
        /// This method handles pauses
        /// Since this is a last minute hack good place to look when things seem to be mismanaging the pause state
        /// </summary>
        /// <param name="state"></param>
        public void OnSoftPauseStateChange( bool state )
        {
            //reset the voice source so the user falls back on the text on pause rather than the sound clip which might be looping
            //Just make sure full text is showing should be done first
            if ( state == true )
            {
                // A clip that is still playing is paused. An idle clip is cleared so that resuming
                // does not replay speech that has already finished.
                if ( voiceSource.isPlaying )
                {
                    voiceSource.Pause();
                }
                else
                {
                    voiceSource.clip = null;
                }

                // While puppeted, the pause hands control to the rig's default hands. Resuming
                // gives the hands back to the avatar and turns IK on again.
                if ( puppeting == true )
                {
                    // disable IK as that can keep hands it position when we don't expect it to
                    SetIK( false );
                    PlayerRigManager.Instance.ShowDefaultHands( true );
                }
            }
            else //resume from pause
            {
                //restart comversation
                if ( voiceSource != null)
                {
                    // On resume, whatever clip is still assigned, meaning one that was playing
                    // when the pause began, is played again.
                    if ( voiceSource.clip != null )
                    {
                        voiceSource.Play();
                    }
                }

                if ( puppeting == true )
                {
                    SetIK( true );
                    PlayerRigManager.Instance.ShowDefaultHands( false );
                }
            }
        }

        /// <summary>
        /// Hard pause changes nothing on the avatar.
        /// </summary>
        public void OnHardPauseStateChange( bool state )
        {
        }
    }
}
