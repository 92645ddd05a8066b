/*
 * Keeps the player's rig root and the tracked eye in step. Transport and SetPositionRotation place
 * the root at a target pose, and the two PoV switches place it so the eye lands at an avatar's or
 * seat's eye height. PerformRecenter moves the eye's parent tracking space so the eye sits on the
 * root and faces its way, and Recenter wraps that in a screen fade when one is active.
 * CheckBounds, meant to run every frame, measures how far the eye has drifted from the root,
 * darkens the screen as it nears the limit and recenters after three seconds fully outside. Update
 * also recenters when the left joypad is pressed.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.Events;
using Mibeza.Avatars;
using Mibeza.VR;
using Mibeza.Audio;
using Mibeza.Utility;
using Avatar = Mibeza.Avatars.Avatar;

namespace Mibeza
{
    /// <summary>
    /// Handles the players physical presence in game world, e.g. tracking their head movements and hand controllers, and adjusting transform hierarchy to manage rig
    /// </summary>
    public class PlayerRig : MonoBehaviour
    {
        /// <summary>
        /// Tracked head point. Its parent is treated as the tracking space that PerformRecenter
        /// rotates and moves, and Awake takes the Camera from its children.
        /// </summary>
        public Transform eyeTarget;
        public Transform leftHandTarget;
        public Transform rightHandTarget;
        public ReferencePoint trackingReference = ReferencePoint.Eye;

        [Header("VR hands rigidbodies")]
        public Transform leftHandRigidbody;
        public Transform rightHandRigidbody;

        private Vector3 boundCenter;
        private bool boundEnabled;
        /// <summary>
        /// Allowed eye-to-root distances, ordered forward, back, vertical; CheckBounds reads them
        /// as Item1, Item2 and Item3.
        /// </summary>
        private (float forward, float back, float vertical) boundRadius = (0.5f, 0.3f, 0.3f);
        /// <summary>
        /// Seconds spent fully outside the bound; cleared as soon as the eye is back within range.
        /// </summary>
        float outOfBoundsTimer;
        bool userPresent = false;
        public UnityAction OnRecenter;

        [Header("Out of bounds overlay UI")]
        [SerializeField] CountdownUI countdownUI;
        [SerializeField] Camera overlayCamera;

        private const bool matchUsersToAvatarsEyeLine = true;
        private Vector3 referencePosition;
        private Quaternion referenceRotation;
        private ReferencePoint currentReferencePoint;
        private bool transporting;
        public static readonly float StandardHeightAboveSeat = 0.75f;

        /// <summary>
        /// Chosen by SwitchToAvatarsPoV. PoVOnly and PoVWithBody differ only in the flag passed to
        /// SetBodyForFirstPersonPoV, while Embodied also seats the avatar, starts puppeting it from
        /// this rig and hides the default hands.
        /// </summary>
        public enum PoVMode
        {
            PoVOnly,
            PoVWithBody,
            Embodied
        }

        public UnityAction OnTransport;
        public CameraController CameraController { get; private set; }
        public Camera camera { get; private set; }

        public Avatar CurrentPoVAvatar { get; set; }

        public Transform EyeTransform { get { return eyeTarget.transform; } }
        public Transform RootTransform { get { return transform; } }
        public Transform CameraTransform { get { return camera.transform; } }
        /// <summary>
        /// While true, Transport ignores new requests; it is cleared after the fade-in, or straight
        /// away for an instant move.
        /// </summary>
        public bool Transporting { get; set; } = false;

        public void Awake()
        {
            // The camera is searched for under eyeTarget and the CameraController anywhere under
            // this rig; GetComponentInChildren yields null for either if none is found.
            camera = eyeTarget.gameObject.GetComponentInChildren<Camera>();
            CameraController = GetComponentInChildren<CameraController>();
        }

        public void Transport(Vector3 position, Quaternion rotation,
            ReferencePoint reference = ReferencePoint.Ground,
            bool instant = true,
            bool recenterOnTransport = true)
        {
            // A request arriving during a fade-driven move is dropped, not queued.
            if (!Transporting)
            {
                AudioController.Instance.PlayUI("transport");
                Transporting = true;
                if (!instant)
                {
                    // The move happens only once the screen is black, so the jump is hidden; the
                    // flag stays set across the 0.3 s fade out and the 0.3 s fade in.
                    ScreenFade.Active.FadeOut(0.3f, () =>
                    {
                        // The camera is reset before placement, so any eye offset
                        // SetPositionRotation reads is taken after the reset.
                        CameraController?.ResetToDefault();
                        SetPositionRotation(position, rotation, reference);
                        if (recenterOnTransport)
                        {
                            PerformRecenter();
                        }
                        OnTransport?.Invoke();
                        ScreenFade.Active.FadeIn(0.3f, () =>
                        {
                            Transporting = false;
                        });
                    });
                }
                else
                {
                    CameraController?.ResetToDefault();
                    SetPositionRotation(position, rotation, reference);
                    if (recenterOnTransport)
                    {
                        PerformRecenter();
                    }
                    OnTransport?.Invoke();
                    Transporting = false;
                }
            }
        }

        public void SwitchToSeatPoV(AvatarSeat seat)
        {
            if (seat != null)
            {
                // Current eye height above the root. Subtracting it leaves the eye, not the root,
                // at the sitting eye height. CurrentPoVAvatar must already be set.
                var offset_y = EyeTransform.position.y - RootTransform.position.y;

                RootTransform.position = seat.transform.position + (Vector3.up * (CurrentPoVAvatar.EyeHeightWhenSitting - offset_y));
                RootTransform.rotation = seat.transform.rotation;
            }
            else
            {
                Debug.LogError("Tried to place " + gameObject.name + " in none existent seat");
            }

            // Raised even when the seat is null and nothing moved.
            OnTransport?.Invoke();
        }

        public void SwitchToAvatarsPoV(Avatar avatar, PoVMode mode)
        {
            // The previous avatar is returned to idle and released before the new one is taken, so
            // this rig puppets at most one avatar.
            if (CurrentPoVAvatar)
            {
                CurrentPoVAvatar.SetBodyForFirstPersonPoV(false, false);
                CurrentPoVAvatar.StopPuppeting();
                CurrentPoVAvatar.SetToIdleAnimation();
                CurrentPoVAvatar = null;
            }

            CurrentPoVAvatar = avatar;

            float offset_y;

            // In VR the headset already lifts the eye above the root, so that lift is subtracted;
            // outside VR the eye is treated as sitting on the root. Example: avatar at y 0,
            // standing eye height 1.6, VR eye 1.7 above root gives root y -0.1 and eye y 1.6.
            if (AppSettings.Features.VR)
            {
                offset_y = EyeTransform.position.y - RootTransform.position.y;
            }
            else
            {
                offset_y = 0;
            }

            var eyeHeightAbove = avatar.IsStanding ? avatar.EyeHeightWhenStanding : avatar.EyeHeightWhenSitting;

            RootTransform.position = avatar.transform.position + (Vector3.up * (eyeHeightAbove - offset_y));

            if (!AppSettings.Features.VR)
            {
                // Reset position in non-VR so zeroing offsets works correctly
                CameraController.ResetToDefault();
            }

            RootTransform.rotation = avatar.transform.rotation;

            OnTransport?.Invoke();

            // Bounds are centred on the eye after placement, using the default radii.
            SetHeadMovementBoundsFromCurrentPosition(0.5f, 0.3f, 0.3f);

            avatar.SetBodyForFirstPersonPoV(true, mode == PoVMode.PoVOnly);

            if (mode == PoVMode.Embodied)
            {
                PlayerRigManager.Instance.ShowDefaultHands(false);
                avatar.PlaceInSeat(avatar.CurrentSeat);
                avatar.StartPuppeting(this);
            }
            else
            {
                PlayerRigManager.Instance.ShowDefaultHands(true);
            }

            OnRecenter?.Invoke();
        }

        // Will realign the Rig so that the current VR headsystem position of the rig
        // is at the desired 'position', and rig's rotation forward matches the 'rotation' direction
        public void SetPositionRotation(Vector3 position, Quaternion rotation, ReferencePoint reference)
        {
            // Only the vertical eye offset is removed; x and z of position are applied to the root
            // as given.
            if (reference == ReferencePoint.Eye)
            {
                // When aligning with eye, convert this to the ground point
                var offset_y = EyeTransform.position.y - RootTransform.position.y;
                RootTransform.position = position + (Vector3.down * offset_y);
            }
            else
            {
                RootTransform.position = position;
            }

            referencePosition = position;
            referenceRotation = rotation;
            currentReferencePoint = reference;
            this.transform.rotation = rotation;
        }

        public void PerformRecenter()
        {
            // Outside VR this returns before touching the tracking space, and OnRecenter is not
            // raised.
            if (!AppSettings.Features.VR)
                return;

            Transform eyeTransform = eyeTarget;
            Transform rootTransform = RootTransform;

            Transform trackingSpace = eyeTarget.parent;
            Vector3 euler = Vector3.zero;
            // Yaw is corrected first because rotating the tracking space swings the eye around its
            // pivot. Example: root yaw 90 and eye yaw 60 turn the tracking space by 30 degrees.
            euler.y = rootTransform.rotation.eulerAngles.y - eyeTransform.rotation.eulerAngles.y;
            trackingSpace.rotation *= Quaternion.Euler(euler);
            // Computed from the eye's position after the rotation, so afterwards the eye's x, y
            // and z all equal the root's. Example: eye at (1, 1.6, 0) with root at the origin
            // shifts the tracking space by (-1, -1.6, 0).
            Vector3 position = Vector3.zero;
            position.x = trackingSpace.position.x + (rootTransform.position.x - eyeTransform.position.x);
            position.y = rootTransform.position.y + (trackingSpace.position.y - eyeTransform.position.y);
            position.z = trackingSpace.position.z + (rootTransform.position.z - eyeTransform.position.z);
            trackingSpace.position = position;

            OnRecenter?.Invoke();
        }

        public void Recenter(bool affectAudio = true)
        {
            // With a fade available, the recenter is hidden behind a 0.3 s fade out and fade in.
            // affectAudio is handed to both fades, and CheckBounds passes false for its forced
            // recenter.
            if (ScreenFade.Active)
            {
                ScreenFade.Active.FadeOut(0.3f, () =>
                {
                    PerformRecenter();
                    ScreenFade.Active.FadeIn(0.3f, () =>
                    {
                        transporting = false;
                    }, affectAudio);
                }, affectAudio);
            }
            else
            {
                PerformRecenter();
            }
        }

        /// <summary>
        /// Radii are stored in the order CheckBounds reads them, and the eye's current position is
        /// recorded as the centre.
        /// </summary>
        public void SetHeadMovementBoundsFromCurrentPosition(float radiusHorizontalForward = 0.5f, float radiusHorizontalBack = 0.3f, float radiusVertical = 0.3f)
        {
            boundEnabled = true;
            boundRadius = (radiusHorizontalForward, radiusHorizontalBack, radiusVertical);
            boundCenter = eyeTarget.position;
        }

        public void DisableBounds()
        {
            boundEnabled = false;
        }

        /// <summary>
        /// Non-VR only, and the CameraController must sit on the eyeTarget object itself.
        /// </summary>
        public void ResetGyro()
        {
            if (!AppSettings.Features.VR)
            {
                eyeTarget.gameObject.GetComponent<CameraController>().ResetGyroOrientation();
            }
        }

        public void CheckBounds()
        {
            if (AppSettings.disableBoundChecks)
                return;

            // All three distances are measured between the eye and the rig root, which
            // PerformRecenter places at the eye.
            float distFromHeadToRoot = Vector3.Distance(EyeTransform.position, RootTransform.position);
            float upDownDist = RootTransform.position.y - EyeTransform.position.y;
            float sideSideDist = Vector2.Distance(new Vector2(EyeTransform.position.x, EyeTransform.position.z), new Vector2(RootTransform.position.x, RootTransform.position.z));

            // During launch there is no fade level or countdown; the eye is pulled back with a
            // faded Recenter whenever it is more than 0.4 from the root.
            if (AppSettings.appIsLaunching)
            {
                if (distFromHeadToRoot > 0.4f)
                {
                    Recenter();
                }

                return;
            }

            float maxDist;
            // Mostly vertical drift uses the vertical radius. Otherwise an eye behind the root's
            // forward axis uses the back radius, and one in front uses the forward radius.
            // Example: eye 0.1 up and 0.25 behind takes the back radius, 0.3.
            if (Mathf.Abs(upDownDist) > Mathf.Abs(sideSideDist))
            {
                maxDist = boundRadius.Item3;
            }
            else if (Vector3.Dot(RootTransform.TransformDirection(Vector3.forward), (EyeTransform.position - RootTransform.position)) < 0)
            {
                maxDist = boundRadius.Item2;
            }
            else
            {
                maxDist = boundRadius.Item1;
            }

            // How far into the boundary is the user
            var escapedPlayArea_0_to_1 = Mathf.InverseLerp(maxDist - 0.1f, maxDist, distFromHeadToRoot);
            // Example with forward radius 0.5: InverseLerp(0.4, 0.5, d) gives 0 up to 0.4, 0.5 at
            // 0.45 and 1 from 0.5 on. This value is added to the screen fade.
            ScreenFade.Active.fadeAdd = escapedPlayArea_0_to_1;

            // Audio affect
            if (!ScreenFade.Active.Fading)
            {
                // Audio settings are left alone while a fade is running, and only switched here
                // otherwise.
                if (escapedPlayArea_0_to_1 > 0f)
                {
                    ScreenFade.Active.AffectAudio = false;
                }
                else
                {
                    ScreenFade.Active.AffectAudio = true;
                }
            }

            if (overlayCamera)
            {
                overlayCamera.enabled = escapedPlayArea_0_to_1 > 0.0f;
            }

            // The timer only runs while the eye is beyond maxDist, and the countdown UI is started
            // on each such frame. More than 3 seconds of it triggers a recenter whose fades leave
            // audio alone.
            if (distFromHeadToRoot > maxDist)
            {
                if (escapedPlayArea_0_to_1 == 1)
                {
                    outOfBoundsTimer = outOfBoundsTimer + Time.deltaTime;

                    if (countdownUI != null)
                    {
                        countdownUI?.StartCountdown();
                    }

                    if (outOfBoundsTimer > 3)
                    {
                        // The player has exceeded our play area
                        Recenter(false);
                    }
                }
            }
            else
            {
                // Coming back inside resets the timer, so the 3 seconds must be continuous.
                outOfBoundsTimer = 0;
                if (countdownUI != null)
                {
                    countdownUI?.StopCountdown();
                }
            }
        }

        public void Update()
        {
            // Only a new press of the left joypad counts, and a missing BSInput.Current is treated
            // as not pressed.
            if (BSInput.Current ? BSInput.Current.GetDown(ButtonType.Joypad, HandType.Left) : false)
            {
                Recenter();
            }
        }
    }
}
