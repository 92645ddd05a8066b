/*
 * Lets a tracked hand press a UI button by touching it, alongside pointer clicks and voice input.
 * On enable it registers with UIInput under a voice phrase and hooks the linked Button's click. A
 * frame later it fits a trigger BoxCollider to the RectTransform, and in VR under a CurvedUI
 * canvas it adds a MeshCollider built from the curved mesh. Hand contact arrives through
 * OnTriggerEnter, or through a bounds check in Update during a hard pause. Both paths pass
 * PressButton's gates before Clicked sends a submit event. Each click stamps UIInput's static lock
 * flag and cooldown time, which PressButton checks on every button, so one press holds off presses
 * on all of them.
 */
using Mibeza.Audio;
using Mibeza.VR;
using CurvedUI;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Plane = UnityEngine.Plane;

namespace Mibeza.Utility
{
    public class BSButton : MonoBehaviour
    {
        [Header("Audio")]
        public bool playSoundEffect = true;

        [Header("Voice Control & Label Options")]
        public string voiceTrigger;
        [Tooltip("Will also disable the label - e.g. for the conversation buttons")]
        public bool ignoreVoiceTrigger = false;
        public bool useTwoWords = false;
        /// <summary>
        /// Static and true only while Clicked dispatches its submit event, so handlers running
        /// synchronously inside that event can tell the press came through this class.
        /// </summary>
        public static bool clickedThisFrame = false;

        [Header("Collider Settings")]
        public bool dynamicallyAdjustCollider = true;
        public Vector2 scaleFactor = Vector2.one;
        public Vector2 positionOffset = Vector2.zero;

        /// <summary>
        /// Trigger box sized to the rect; it is disabled once a MeshCollider replaces it.
        /// </summary>
        BoxCollider collider;
        RectTransform rect;
        Button button;
        Plane plane;
        float enabledTime;
        Selectable selectable;

        Collider leftHandCollider;
        Collider rightHandCollider;

        /// <summary>
        /// Seconds added to Time.unscaledTime to form UIInput.coolDownTimer after any click.
        /// </summary>
        const float COOLDOWN_TIME = 0.2f;
        /// <summary>
        /// A button ignores hand presses for this long after enabling: enabled at t=10.0, presses
        /// before t=10.3 are dropped.
        /// </summary>
        const float TIME_BEFORE_ACTIVE = 0.3f;
        const string HAND = "Hand";


        private void Awake()
        {
            // Hand colliders are cached once for the paused overlap check in Update, so
            // PlayerRigManager.Instance and its hands must exist before any BSButton wakes.
            leftHandCollider = PlayerRigManager.Instance.leftHand.GetComponentInChildren<Collider>();
            rightHandCollider = PlayerRigManager.Instance.rightHand.GetComponentInChildren<Collider>();

            rect = GetComponent<RectTransform>();
            button = GetComponent<Button>();
            selectable = GetComponent<Selectable>();

            collider = GetComponent<BoxCollider>();
            // An existing BoxCollider is reused. It is made a trigger so hands pass through and
            // raise OnTriggerEnter instead of being pushed back.
            if (collider == null) collider = gameObject.AddComponent<BoxCollider>();
            collider.isTrigger = true;

            // The EventTrigger gets PointerEnter and PointerExit entries with no callbacks
            // attached.
            AddEventTrigger();
        }


        void OnEnable()
        {
            // Stored in unscaled time, since scaled time stops under a hard pause.
            // PressButton compares this against Time.unscaledTime either way.
            enabledTime = Time.unscaledTime;
            // Added here and removed in OnDisable so repeated enable cycles do not stack
            // listeners; skipped when there is no Button.
            button?.onClick.AddListener(OnLinkedButtonClick);
            StartCoroutine(WaitAndSetSize());

            if (!ignoreVoiceTrigger)
            {
                // The phrase is voiceTrigger when set, otherwise the text of the first child
                // TMP_Text, or null if there is none.
                UIInput.AddButton(selectable, string.IsNullOrEmpty(voiceTrigger) ? GetComponentInChildren<TMP_Text>()?.text : voiceTrigger);
            }
        }


        void OnDisable()
        {
            button?.onClick.RemoveListener(OnLinkedButtonClick);
            // Runs even when ignoreVoiceTrigger skipped registration.
            UIInput.RemoveButton(selectable);
        }


        /// <summary>
        /// Pointer clicks on the linked Button also play the sound and stamp the cooldown, so a
        /// hand touch right after a ray click is rejected.
        /// </summary>
        public void OnLinkedButtonClick()
        {
            if (playSoundEffect)
            {
                AudioController.Instance?.PlayUI(UISounds.Click);
            }

            LockUIPressesTemporarily();
        }


        void AddEventTrigger()
        {
            var eventTrigger = gameObject.AddComponent<EventTrigger>();

            EventTrigger.Entry entryEnter = new EventTrigger.Entry() { eventID = EventTriggerType.PointerEnter };
            EventTrigger.Entry entryExit = new EventTrigger.Entry() { eventID = EventTriggerType.PointerExit };

            eventTrigger.triggers.Add(entryEnter);
            eventTrigger.triggers.Add(entryExit);

        }


        public void OnTriggerEnter(Collider other)
        {
            // Only colliders tagged "Hand" go on; everything else returns before any press.
            if (other.CompareTag(HAND))
            {
                plane.SetNormalAndPosition(transform.forward, transform.position);
            }

            else return;

            HandType type = HandType.Right;
            // The side comes from the parent object's name: any "_l" or "_L" in it means left,
            // otherwise right. For example, "hand_l" gives Left.
            if (other.transform.parent.name.Contains("_l") || other.transform.parent.name.Contains("_L")) type = HandType.Left;

            PressButton(type);
        }


        public void PressButton(HandType handType)
        {
            // Gates in order: global lock, disabled component, non-interactable Button, Available
            // false, within 0.3 s of enabling, or before the shared cooldown ends. A click at
            // t=5.00 sets coolDownTimer to 5.20, so a touch at 5.15 is rejected. Haptics fire only
            // when every gate passes.
            if (UIInput.lockUIPresses || !enabled) return;

            if (button && !button.interactable) return;

            if (!Available()) return;

            if (enabledTime + TIME_BEFORE_ACTIVE > Time.unscaledTime || UIInput.coolDownTimer > Time.unscaledTime) return;

            BSInput.Current.Haptic(HapticType.Confirm, handType);
            // Forced, since the lock and enabled checks have already passed above.
            Clicked(true);
        }


        /// <summary>
        /// Unforced calls honour the lock and enabled state. Forced calls skip them.
        /// </summary>
        public virtual void Clicked(bool forceAlways = false)
        {
            if (!forceAlways)
            {
                if (UIInput.lockUIPresses || !enabled) return;
            }

            clickedThisFrame = true;
            // Selecting first makes this Button the selected object when submit runs. Button's
            // submit invokes onClick, which reaches OnLinkedButtonClick for the sound and lock.
            GetComponent<Button>()?.Select();
            ExecuteEvents.Execute(gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);

            // Stamped after the submit, so the cooldown counts from now even if no handler took
            // the event.
            LockUIPressesTemporarily();
            clickedThisFrame = false;
        }


        /// <summary>
        /// At unscaled time 12.0 this sets coolDownTimer to 12.2 and raises lockUIPresses.
        /// </summary>
        void LockUIPressesTemporarily()
        {
            // The cooldown is stamped in unscaled time, matching the clock PressButton
            // always reads.
            var time = Time.unscaledTime;

            UIInput.TriggerUILock();
            UIInput.coolDownTimer = time + COOLDOWN_TIME;
            UIInput.lockUIPresses = true;
        }


        void Update()
        {
            // A hard pause stops scaled time, which also stops physics steps and their trigger
            // callbacks. Update therefore polls overlap itself. A hand held in place calls
            // PressButton every frame, and its cooldown and lock gates decide each call.
            if (AppSettings.HardPaused)
            {
                if (rightHandCollider != null)
                {
                    // Bounds are world-axis-aligned boxes, so near the corners of a rotated button
                    // a hand can count without touching the surface.
                    if (collider.bounds.Intersects(rightHandCollider.bounds))
                    {
                        PressButton(HandType.Right);
                    }
                }

                if (leftHandCollider != null)
                {
                    if (collider.bounds.Intersects(leftHandCollider.bounds))
                    {
                        PressButton(HandType.Left);
                    }
                }
            }
        }


        public IEnumerator CreateMeshCollider()
        {
            //Add image and vertex effect if they dont exist already
            gameObject.AddComponentIfMissing<Image>();
            gameObject.AddComponentIfMissing<CurvedUIVertexEffect>();

            //THX unity for rebuilding ui canvas elements only when they are enabled....
            //Need to now make image enabled for 1 frame so that CurvedUI can rebuild the mesh
            //If we dont do this, the collider will have wrong bounds

            bool wasImageEnabled = gameObject.GetComponent<Image>().enabled;
            gameObject.GetComponent<Image>().enabled = true;

            //Need to wait for mesh to be rebuilt 
            yield return new WaitForSeconds(1);

            //Generate collider and mesh.
            VertexHelper vh = new VertexHelper();

            // ModifyMesh fills the empty VertexHelper with the curved vertices that become the
            // collider shape.
            GetComponent<CurvedUIVertexEffect>().ModifyMesh(vh);

            Mesh mesh = new Mesh();
            mesh.name = "Button Mesh";
            vh.FillMesh(mesh);
            GetComponent<CurvedUIVertexEffect>().CurvingRequired = true;
            mesh.Optimize();

            //Assign collider stuff
            MeshCollider meshCollider = gameObject.AddComponentIfMissing<MeshCollider>();
            // A new Mesh is built and assigned on every call.
            meshCollider.sharedMesh = mesh;

            //Disable boxcollider
            gameObject.GetComponent<BoxCollider>().enabled = false;

            //Set the image to how it was before...
            gameObject.GetComponent<Image>().enabled = wasImageEnabled;
        }


        /// <summary>
        /// Rebuilds the collider mesh without the Image toggle or wait. It returns silently unless
        /// both CurvedUIVertexEffect and MeshCollider are already present, as CreateMeshCollider
        /// leaves them.
        /// </summary>
        public void UpdateMeshCollider()
        {
            var vertexEffect = GetComponent<CurvedUIVertexEffect>();
            if (vertexEffect == null) return;

            var meshCollider = GetComponent<MeshCollider>();
            if (meshCollider == null) return;

            //Generate collider and mesh.
            VertexHelper vh = new VertexHelper();

            vertexEffect.ModifyMesh(vh);

            Mesh mesh = new Mesh();
            mesh.name = "Button Mesh";
            vh.FillMesh(mesh);
            vertexEffect.CurvingRequired = true;
            mesh.Optimize();

            //Assign collider stuff
            meshCollider.sharedMesh = mesh;

            //Disable boxcollider
            if (gameObject.GetComponent<BoxCollider>()) gameObject.GetComponent<BoxCollider>().enabled = false;
        }


        IEnumerator WaitAndSetSize()
        {
            // With adjustment off, neither the box resize nor the curved setup runs, and the
            // collider keeps whatever size it had.
            if (!dynamicallyAdjustCollider) yield break;

            // Waiting a frame lets the RectTransform's rect settle before it is read; the second
            // wait separates the resize from the curved setup.
            yield return null;
            ResizeCollider();
            yield return null;

            AddCurvedProperties();
        }


        public void ResizeCollider()
        {
            // The box uses the rect's local size with a fixed depth of 10. A 200×80 rect centred
            // at the origin gives size (200, 80, 10) and centre (0, 0).
            collider.size = new Vector3(rect.rect.size.x, rect.rect.size.y, 10);
            collider.center = rect.rect.center;
        }

        void AddCurvedProperties()
        {
            // The curved collider is built only in VR and under a CurvedUISettings parent;
            // otherwise the box stays.
            if (!AppSettings.Features.VR) return;

            CurvedUISettings customCanvasSettings = GetComponentInParent<CurvedUISettings>();
            if (customCanvasSettings == null) return;

            customCanvasSettings.AddEffectToChildren();

            StartCoroutine(CreateMeshCollider());
        }


        public void UpdateSpeechKey(string key)
        {
            voiceTrigger = key;
            // The UIInput entry is updated even when ignoreVoiceTrigger kept the button from
            // registering.
            UIInput.UpdateSpeechKey(selectable, key);
        }


        public virtual bool Available()
        {
            var selectable = GetComponent<Selectable>();
            // Needs the object active both locally and in the hierarchy, and the Selectable active
            // and interactable. IsInteractable also takes parent CanvasGroups into account.
            return gameObject.activeSelf && gameObject.activeInHierarchy && selectable.IsActive() && selectable.interactable && selectable.IsInteractable();
        }


        void SimulateClick()
        {
            // Unforced, so the global lock and enabled state can block it.
            Clicked();
        }


        void SimulateForcedClick()
        {
            Clicked(true);
        }


        void SetButtonTextAsVoiceTrigger()
        {
            // The label is lowercased before being stored as the phrase.
            voiceTrigger = GetComponentInChildren<TMP_Text>().text.ToLower();
        }
    }
}
