using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using CurvedUI;
using Mibeza.Audio;
using Mibeza.UI;
using Mibeza.Utility;

namespace Mibeza.UI {

    /// <summary>
    /// Generic pop-up
    /// can be shows / hidden, with an animation trigger of open and close
    /// </summary>
    [RequireComponent(typeof(UIWindow))]
    public class PopupUI : MonoBehaviour, IHideable
    {
        public static readonly string Header = "Title";

        [SerializeField][Tooltip("Not implemented yet - but will allow a generic animator, otherwise default behaviour")] private Animator animator;
        [SerializeField] private bool showOnAwake = false;

        [Tooltip("This defines the priority that this pop-up appears in, 0 - default, 1 - application menus, 2 - system menus")]
        [SerializeField] private Layers layer = Layers.Default;
        private enum Layers
        {
            Default = 0,
            Application = 1,
            System = 2
        };

        /// <summary>
        /// Static stack used to handle layering of ui popups.
        /// When an ui panel is activated, it's added to this stack,
        /// when removed, it is removed from the stack.
        /// All visible UI panels are lowered to the ground when ui panels are stacked on top of each other.
        /// When a UI panel is closed, all UI panels move up equal to the amount of matching UI panels in the stack.
        /// </summary>
        private static Stack<Layers> layers = new Stack<Layers>();
        private bool justActivated = false;
        private Vector3 initialShowPosition;

        protected static readonly int OpenTriggerID = Animator.StringToHash("Open");
        protected static readonly int CloseTriggerID = Animator.StringToHash("Close");
        protected bool showActivated = false;
        protected const float transitionTime = 0.5f;
        private Action onComplete;

        private static Action<Layers, Layers> OnLayerChange = null;
        public bool visible { get; protected set; } // private set but needs to be protected to support sub classes
        public Action onShow;
        public Action onHide;
        private bool animationRunning = false;

        private const float LAYER_MOVEMENT_DISTANCE = 0.15f;
        private static Layers TopLayer { get => layers.Count > 0 ? layers.Peek() : Layers.Default; }

        /// <summary>
        /// Checks if this ui layer is the top layer
        /// </summary>
        public bool IsTopLayer() { return TopLayer == layer; }

        /// <summary>
        /// Adds the new layer, but only if a higher layer
        /// </summary>
        /// <param name="newLayer">New layer.</param>
        private void AddLayer(Layers newLayer)
        {
            if (newLayer > TopLayer)
            {
                // Listeners are told the old top layer and the new one before the push, so
                // TopLayer still returns the old value while they run.
                OnLayerChange?.Invoke(TopLayer, newLayer);
                layers.Push(newLayer);
            }
        }

        /// <summary>
        /// Removes the current layer from the stack, wherever it sits
        /// </summary>
        /// <param name="thisLayer">This layer.</param>
        private void RemoveLayer(Layers thisLayer)
        {
            // A panel that is not at the top is taken out of the stack while the order of the
            // remaining entries is kept, so panels can close in any order.
            if (thisLayer > Layers.Default && thisLayer == TopLayer)
            {
                layers.Pop();
                OnLayerChange?.Invoke(thisLayer, TopLayer);
            }
            else if (thisLayer > Layers.Default && layers.Contains(thisLayer))
            {
                layers = new Stack<Layers>(layers.Where(l => l != thisLayer).Reverse());
            }
        }

        /// <summary>
        /// Show the dialog
        /// </summary>
        public virtual void Show(Action onComplete = null)
        {
            this.onComplete = onComplete;

            // A second Show on a visible panel completes at once and does not replay the animation
            // or push its layer again.
            if (visible)
            {
                onComplete?.Invoke();
                return;
            }
            // The position is recorded before any push-back, so HandleLayerChange always offsets
            // from where the panel was shown.
            initialShowPosition = transform.localPosition;
            visible = true;
            showActivated = true;
            if (!justActivated)
            {
                justActivated = true;
            }
            gameObject.SetActive(true);
            AudioController.Instance?.PlayUI(UISounds.Appear);

            AddLayer(layer);

            if (animator)
            {
                animator.SetTrigger(OpenTriggerID);
            }
            else
            {
                Debug.LogError(gameObject.name + " popup has not been assigned an animator and so defaulting to simple fade");
                // Without an animator, the CanvasGroup fade calls onComplete. With an animator,
                // the LateUpdate path does it instead.
                GetComponent<CanvasGroup>()
                    .DOFade(1.0f, 0.2f).From(0.0f)
                    .OnComplete(() =>
                    {
                        onComplete?.Invoke();
                        onShow?.Invoke();
                    });
            }


            ForceRefreshUIWindow();

            if (ConfigManager.GetBool("screenReader"))
            {
                Announcements.PlayAnnouncement(Announcements.AnnouncementType.PopupAppear);
            }
        }

        private void LateUpdate()
        {
            // The completion callbacks are started a frame after activation, so the coroutine runs
            // on an object that is already active.
            if (justActivated)
            {
                justActivated = false;
                StartCoroutine(RefreshCanvases());
                if (animator)
                {
                    StartCoroutine(InvokeOnAnimationCompleteCR(() =>
                    {
                        onComplete?.Invoke();
                        onShow?.Invoke();
                    }));
                }

            }
        }

        private IEnumerator RefreshCanvases()
        {
            CurvedUI.CurvedUISettings myCurvedSettings = gameObject.GetComponent<CurvedUI.CurvedUISettings>();
            if (myCurvedSettings)
            {
                myCurvedSettings.AddEffectToChildren();
                yield return new WaitForSeconds(transitionTime);

                foreach (TMPro.TMP_Text t in myCurvedSettings.GetComponentsInChildren<TMPro.TMP_Text>(true))
                {
                    //Force the update by calling ForceMeshUpdate in all TMP_Text components
                    t.ForceMeshUpdate();
                }
            }
        }

        /// <summary>
        /// This is called via animation event, so whilst the animation is running
        /// any closing events will be delayed until the animation has finished
        /// </summary>
        public void AnimationEvent_OnAnimationComplete()
        {
            animationRunning = false;
        }

        public virtual void Hide(Action onComplete = null)
        {
            if (!visible)
            {
                onComplete?.Invoke();
                return;
            }

            RemoveLayer(layer);
            showActivated = false;

            AudioController.Instance?.PlayUI(UISounds.Disappear);

            if (animator)
            {
                animator.ResetTrigger(OpenTriggerID);
                animator.SetTrigger(CloseTriggerID);
                StartCoroutine(InvokeOnAnimationCompleteCR(() =>
                {
                    gameObject.SetActive(false);
                    // Visible turns false only after the close animation, so a Show during the
                    // animation returns at once.
                    visible = false;
                    onComplete?.Invoke();
                    onHide?.Invoke();
                }));
            }
            else
            {
                GetComponent<CanvasGroup>()
                    .DOFade(0.0f, 0.2f).From(1.0f)
                    .OnComplete(() =>
                    {
                        gameObject.SetActive(false);
                        visible = false;
                        onComplete?.Invoke();
                        onHide?.Invoke();
                    });
            }
            if (ConfigManager.GetBool("screenReader"))
            {
                Announcements.PlayAnnouncement(Announcements.AnnouncementType.PopupClose);
            }
            // Clearing the selection stops keyboard or controller input from reaching a button on
            // the hidden panel.
            EventSystem.current?.SetSelectedGameObject(null);
        }
        
        /// <summary>
        /// Is this panel visible?
        /// </summary>
        public bool Visible
        {
            get
            {
                return visible;
            }
        }

        /// <summary>
        /// Waits until the animation signals completion, or one second has passed,
        /// before calling the action.
        /// </summary>
        private IEnumerator InvokeOnAnimationCompleteCR(Action action)
        {
            float time = 0;
            animationRunning = true;
            // The one-second timeout means a close animation without the completion event still
            // finishes hiding.
            yield return new WaitUntil(() => { time += Time.deltaTime; return !animationRunning || time > 1.0f; });

            if (time > 1.0f)
            {
                Debug.LogWarning("Dialog closed before animator finished - suggests there is no end trigger event in the animation");
            }
            action?.Invoke();
        }

        public virtual IEnumerator HideCR()
        {
            bool complete = false;
            Hide(() => { complete = true; });

            yield return new WaitWhile(() => !complete);
        }

        public virtual IEnumerator ShowCR()
        {
            bool complete = false;
            Show(() => { complete = true; });

            yield return new WaitWhile(() => !complete);
        }

        public virtual void Awake()
        {
            // A panel that was already shown before Awake ran stays active.
            if (!showOnAwake && !showActivated)
            {
                gameObject.SetActive(false);
            }

            InitNavigation();
        }

        public void ForceRefreshUIWindow()
        {
            if (ConfigManager.GetBool("keyboardNavigation"))
            {
                UIWindow uIWindow = gameObject.GetComponent<UIWindow>();
                if (uIWindow != null)
                {
                    uIWindow.SetupUIElements();
                }
            }
        }

        private void InitNavigation()
        {
            if (this.GetComponent<UIWindow>() == null)
            {
                gameObject.AddComponent<UIWindow>();
            }
        }



        /// <summary>
        /// Called when layers are changed. Pushes all UI panels backwards when
        /// UI panels are stacked on top of each other. Newly added panels are already
        /// located at and lowered position, so no change is needed.
        /// </summary>
        private void HandleLayerChange(Layers oldLayer, Layers newLayer)
        {
            if (visible && oldLayer != newLayer)
            {
                // The panel is pushed back once for each layer the new top layer is above its own.
                // For example, a Default panel under a System top layer moves back by 2 × 0.15
                // units and stops taking input.
                int transforCount = newLayer - layer;

                if (transforCount < 0)
                {
                    transforCount = 0;
                }

                transform.DOLocalMove(initialShowPosition + (new Vector3(0, 0, 1) * LAYER_MOVEMENT_DISTANCE * transforCount), 0.3f);

                transform.AddComponentIfMissing<CanvasGroup>().interactable = transforCount == 0;
            }
        }

        public void SetLocalisedText(string element, string localisationID)
        {
            TextUtils.SetLocalisedText(gameObject, element, localisationID);
        }



        public virtual void OnEnable()
        {
            // The handler is static, so every enabled panel hears layer changes. It is removed in
            // OnDisable so disabled panels do not react.
            OnLayerChange += HandleLayerChange;
            if (showOnAwake)
            {
                Show();
            }

        }


        public void OnDisable()
        {
            OnLayerChange -= HandleLayerChange;
        }
    }
}
