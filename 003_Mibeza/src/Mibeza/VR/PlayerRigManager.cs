/*
 * Sets up a single player rig by loading the NoVRRig prefab under this object and installing
 * NoVR_Input as BSInput.Current, then points the default hands' FollowTransform at the rig's hand
 * targets. Each frame it polls user presence and raises OnUserPresenceChange on a change. If
 * autoRecenter is on, it recenters with a fade when the user appears. It also records the last
 * present time and, in VR, calls the rig's CheckBounds. Other members toggle the default hands,
 * hand colliders and, in VR only, the rig hands' MovementCalculation tracking.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices.ComTypes;
using Mibeza.Avatars;
using Mibeza.Utility;
using UnityEngine;
using UnityEngine.InputSystem.UI;
using Camera = UnityEngine.Camera;

namespace Mibeza.VR
{
    /// <summary>
    /// Manages the lifecycle of the PlayerRig related to VR availability and persistance across level loads.
    /// </summary>
    public class PlayerRigManager : Singleton<PlayerRigManager>
    {
        public enum Hand { Left, Right }
        public PlayerRig ActiveRig { get; private set; }

        [Header("Default non-embodied hands")]
        public GameObject leftHand;
        public GameObject rightHand;

        [SerializeField]
        [Tooltip("You can disable bound checking for debugging purposes - normally this is controlled via code")]
        bool allowBounds = true;
        [SerializeField]
        [Tooltip("Generates a recenter when the user puts on their headset")]
        bool autoRecenter = true;

        bool userPresent = false;
        private bool boundEnabled;
        private bool recenterNextFrame = false;
        private DateTime lastUserPresentTime;

        public Action<bool> OnUserPresenceChange;

        private bool trackingLost = true;
        private float bound = 0.4f;

        public enum InteractionTypes { VR, Touch, Pointer }

        private void SetupRig()
        {

            GameObject rig = null;
            if (!ActiveRig)
            {
                // A rig already assigned is kept and the prefab is loaded only when none exists,
                // while the input component is added on every call.
                rig = Instantiate(Resources.Load("NoVRRig")) as GameObject;
            }

            BSInput.Current = gameObject.AddComponent<NoVR_Input>();

            BSLogger.Log("PlayerRigManager Instantiated NoVRRig", BSLogger.LogClassification.Info);

            // Called before ActiveRig is assigned; it only touches the default hands and raises
            // the embodiment event.
            ShowDefaultHands(false);
            Screen.sleepTimeout = SleepTimeout.NeverSleep;

            if (rig)
            {
                rig.transform.SetParent(transform, false);
                rig.SetActive(true);
                ActiveRig = rig.GetComponent<PlayerRig>();
            }

            if (ActiveRig == null)
            {
                Debug.LogError("Could not set up PlayerRig correctly");
                return;
            }
        }

        /// <summary>
        /// true makes the colliders solid (isTrigger off) and false turns them into triggers. This
        /// covers both default hands and the user avatar, when AvatarManager returns one.
        /// </summary>
        public void HandsPhysics(bool state)
        {
            var leftHandColliders = leftHand.GetComponentsInChildren<Collider>();
            var rightHandColliders = rightHand.GetComponentsInChildren<Collider>();

            foreach (Collider collider in leftHandColliders)
            {
                collider.isTrigger = !state;
            }

            foreach (Collider collider in rightHandColliders)
            {
                collider.isTrigger = !state;
            }

            var userAvatar = AvatarManager.Instance.GetUserAvatar();

            if (userAvatar)
            {
                var userColliders = userAvatar.GetComponentsInChildren<Collider>();

                foreach (Collider collider in userColliders)
                {
                    collider.isTrigger = !state;
                }
            }
        }

        public void ShowDefaultHands(bool state = true)
        {
            // Outside VR the hands may be hidden but never shown; a request to show returns before
            // anything, including the embodiment event.
            if ((!AppSettings.Features.VR) && state)
            {
                return;
            }

            if (leftHand && rightHand)
            {
                leftHand.gameObject.SetActive(state);
                rightHand.gameObject.SetActive(state);

                // Snap hands to seated positions when swapping to the avatar
                var rightFollowTransform = rightHand.GetComponent<FollowTransform>();
                rightFollowTransform.UpdatePositionNow();

                var leftFollowTransform = leftHand.GetComponent<FollowTransform>();
                leftFollowTransform.UpdatePositionNow();
            }

            // Raised with a null avatar whenever hands are hidden, or shown in VR, even if either
            // hand reference is missing.
            AvatarManager.OnEmbodimentChange?.Invoke(null, state);
        }

        /// <summary>
        /// Both rig hand targets must carry a MovementCalculation component.
        /// </summary>
        public void TrackHandMovement(bool track)
        {
            if (!AppSettings.Features.VR)
                return;

            if (track)
            {
                ActiveRig.leftHandTarget.GetComponent<MovementCalculation>().StartTracking();
                ActiveRig.rightHandTarget.GetComponent<MovementCalculation>().StartTracking();
            }
            else
            {
                ActiveRig.leftHandTarget.GetComponent<MovementCalculation>().StopTracking();
                ActiveRig.rightHandTarget.GetComponent<MovementCalculation>().StopTracking();
            }
        }

        public void PauseHandMovement(bool pause)
        {
            if (!AppSettings.Features.VR)
                return;

            if (pause)
            {
                ActiveRig.leftHandTarget.GetComponent<MovementCalculation>().PauseTracking();
                ActiveRig.rightHandTarget.GetComponent<MovementCalculation>().PauseTracking();
            }
            else
            {
                ActiveRig.leftHandTarget.GetComponent<MovementCalculation>().ResumeTracking();
                ActiveRig.rightHandTarget.GetComponent<MovementCalculation>().ResumeTracking();
            }
        }

        /// <summary>
        /// Before any presence is seen, lastUserPresentTime holds DateTime's default, so this
        /// returns a very large span.
        /// </summary>
        public TimeSpan TimeSinceLastUserPresence { get { return DateTime.Now - lastUserPresentTime; } }

        /// <summary>
        /// true if either hand alone is active in the hierarchy.
        /// </summary>
        public bool IsShowingDefaultHands()
        {
            if (leftHand && leftHand.gameObject.activeInHierarchy)
                return true;

            if (rightHand && rightHand.gameObject.activeInHierarchy)
                return true;

            return false;
        }

        /// <summary>
        /// SetupRig runs first because wiring the hands needs ActiveRig. An
        /// InputSystemUIInputModule is expected in the scene and is enabled.
        /// </summary>
        private void Awake()
        {
            SetupRig();

            if (leftHand && rightHand)
            {
                leftHand.GetComponent<FollowTransform>().targetTransform = ActiveRig.leftHandTarget;
                rightHand.GetComponent<FollowTransform>().targetTransform = ActiveRig.rightHandTarget;
            }

            var UI = FindObjectOfType<InputSystemUIInputModule>();
            UI.enabled = true;
        }

        private void Update()
        {
            bool userPresentNow = BSInput.Current.UserPresence();
            // userPresent still holds last frame's value here, so this check and the autoRecenter
            // one below react only to transitions; it is updated at the end.
            if (userPresentNow != userPresent)
            {
                OnUserPresenceChange?.Invoke(userPresentNow);
            }

            if (autoRecenter && userPresentNow != userPresent)
            {
                if (userPresentNow)
                {
                    ActiveRig.Recenter();
                }
            }

            if (userPresentNow)
            {
                lastUserPresentTime = DateTime.Now;
            }

            if (allowBounds && AppSettings.Features.VR)
            {
                // CheckBounds runs only when allowBounds is set in the inspector and the app is in
                // VR.
                ActiveRig.CheckBounds();
            }

            userPresent = userPresentNow;
        }

        private void LateUpdate()
        {
            // The flag is cleared before use, so one request yields one unfaded recenter after the
            // frame's Update calls.
            if (recenterNextFrame)
            {
                recenterNextFrame = false;
                ActiveRig.PerformRecenter();
            }
        }

        public void Start()
        {
            // Seeding from current presence means a user already present at start raises no change
            // event and no recenter on the first frame.
            userPresent = BSInput.Current.UserPresence();
        }

        private IEnumerator WaitForRecenter()
        {
            // Waits one second, then recenters through the faded path.
            yield return new WaitForSeconds(1f);
            ActiveRig.Recenter();
        }
    }
}
