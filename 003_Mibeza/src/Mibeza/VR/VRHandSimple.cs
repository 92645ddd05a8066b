/*
 * Drives the animation inputs of one VR hand each frame from the current BSInput state. Update
 * reads grip, trigger and joypad values into boolean flags. It then eases four blend weights
 * between 0 and 1 and records the joypad's horizontal value. Outside callers can set holding and
 * force-default flags: holding blocks the forced pointing pose, and force-default pushes every
 * blend toward zero. Awake finds the Animator before Start looks up its layer indices, and
 * enabling or disabling the component switches the Animator with it.
 */
using UnityEngine;
using Mibeza.Utility;

namespace Mibeza.VR
{
    public class VRHandSimple : MonoBehaviour
    {
        [SerializeField]
        private HandType hand = HandType.Right;

        public Animator animator;

        private const string ANIM_LAYER_NAME_POINT = "Point Layer";
        private const string ANIM_LAYER_NAME_CLICK = "Click Layer";
        private const string ANIM_LAYER_NAME_HOLD = "Hold Layer";
        private const string ANIM_LAYER_NAME_THUMB = "Thumb Layer";

        private const string ANIM_PARAMETER_NAME_THUMB_MOVE = "ThumbMoveParameter";

        private const float INPUT_RATE_CHANGE = 20.0f;
        /// <summary>
        /// Grip, trigger and joypad x values must go past this magnitude to count as pressed, so
        /// small readings near zero count as released.
        /// </summary>
        private const float TRIGGER_THRESHOLD = 0.05f;

        private bool isPointing;
        private bool isClicking;
        private bool isHolding;
        private bool isMovingThumb;

        /// <summary>
        /// When true, ForcePointing returns false and every blend in Update eases toward zero,
        /// whatever the input.
        /// </summary>
        private bool forceDefaultAnimation;

        private float pointBlend;
        private float clickBlend;
        private float holdBlend;
        private float thumbBlend;
        private float thumbMove;

        /// <summary>
        /// The layer indices stay at -1 when Start finds no Animator to query.
        /// </summary>
        private int animLayerIndexClick = -1;
        private int animLayerIndexPoint = -1;
        private int animLayerIndexHold = -1;
        private int animLayerIndexThumb = -1;

        public HandType Hand
        {
            get
            {
                return hand;
            }
            set
            {
                hand = value;
            }
        }

        void Awake()
        {
            // An Animator assigned in the Inspector is kept; otherwise the one on this GameObject
            // is used, and the field stays null if there is none.
            if (!animator) animator = GetComponent<Animator>();
        }

        void Start()
        {
            if (animator)
            {
                animLayerIndexPoint = animator.GetLayerIndex(ANIM_LAYER_NAME_POINT);
                animLayerIndexClick = animator.GetLayerIndex(ANIM_LAYER_NAME_CLICK);
                animLayerIndexHold = animator.GetLayerIndex(ANIM_LAYER_NAME_HOLD);
                animLayerIndexThumb = animator.GetLayerIndex(ANIM_LAYER_NAME_THUMB);
            }
        }

        private void Update()
        {
            // With no active input source, nothing in Update runs and every blend keeps its last
            // value.
            if (!BSInput.Current)
                return;

            UpdateButtonStates();

            // While ForcePointing holds, the point blend jumps straight to 1 instead of easing up.
            pointBlend = ForcePointing() ? 1.0f : InputValueRateChange(!forceDefaultAnimation && isPointing, pointBlend);
            clickBlend = InputValueRateChange(!forceDefaultAnimation && isClicking, clickBlend);
            holdBlend = InputValueRateChange(!forceDefaultAnimation && isHolding, holdBlend);
            thumbBlend = InputValueRateChange(!forceDefaultAnimation && isMovingThumb, thumbBlend);
            // Unlike the blends, the thumb value is taken directly each frame and keeps its sign.
            thumbMove = BSInput.Current.GetAxis(ButtonType.Joypad, hand).x;

            UpdateAnimStates();
        }

        private void UpdateButtonStates()
        {
            // Forced pointing also sets isPointing, so the flag agrees with pointBlend.
            isPointing = ForcePointing() || BSInput.Current.GetScalar(ButtonType.Grip, hand) > TRIGGER_THRESHOLD;
            isClicking = BSInput.Current.GetScalar(ButtonType.Trigger, hand) > TRIGGER_THRESHOLD;
            // Both directions count: an x of 0.3 or -0.3 sets the flag, but 0.04 does not.
            isMovingThumb = BSInput.Current.GetAxis(ButtonType.Joypad, hand).x > TRIGGER_THRESHOLD ||
                            BSInput.Current.GetAxis(ButtonType.Joypad, hand).x < -TRIGGER_THRESHOLD;
        }

        public void ChangeState(bool state)
        {
            enabled = state;
            animator.enabled = state;
        }

        public void OnDisable()
        {
            animator.enabled = false;
        }

        public void OnEnable()
        {
            animator.enabled = true;
        }

        private bool ForcePointing()
        {
            // Holding overrides UI pointing, so a hand that is holding keeps its hold pose.
            return (!forceDefaultAnimation && UIInput.ShouldAnimateVRHandToPoint() && !isHolding);
        }

        public void ChangeHoldingState(bool state)
        {
            // isHolding changes only through this call, since UpdateButtonStates never sets it.
            isHolding = state;
        }

        public void ChangeForceDefaultState(bool state)
        {
            forceDefaultAnimation = state;
        }

        private float InputValueRateChange(bool isDown, float value)
        {
            // At 20 units per second, a blend crosses the full range in 0.05 s. At 90 fps each
            // frame moves it by about 0.22, so it goes from 0 to 1 in five frames.
            float rateDeltaTime = Time.deltaTime * INPUT_RATE_CHANGE;
            float direction = isDown ? 1.0f : -1.0f;

            return Mathf.Clamp01(value + rateDeltaTime * direction);
        }

        private void UpdateAnimStates()
        {
            if (animator == null || animator.runtimeAnimatorController == null)
                return;
        }
    }
}
