/*
 * Shows and places a caption panel: DisplayCaptions sets the text (optionally prefixed with a
 * speaker name), applies background and text colours from config, and in VR places the panel near
 * a given point. Update then keeps the panel in view each frame: it hides and reshows it around
 * open panels, and eases it toward that spot or toward the camera's forward direction. Font size
 * follows a percentage multiplier pushed by CaptionsFontSizeController, and scale grows with the
 * square root of the distance to the player's eye.
 */
using Mibeza.UI;
using Mibeza.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Mibeza.VR;

namespace Mibeza
{
    public class CaptionsTarget : ScriptTarget
    {
        /// <summary>
        /// Alpha used for the background both when Start builds its colour and when
        /// ToggleCaptionsBackgroundVisibility(true) restores it.
        /// </summary>
        private float captionsBackgroundInitialAlpha = .7f;

        private Color captionColour = new Color(255,255,255,1);

        [SerializeField] private Image captionBackground;
        [SerializeField] private TextMeshProUGUI textField;
        [SerializeField] private float defaultFontSize;
        private CaptionsFontSizeController CaptionsFontSizeControler;
        private bool hasCaptionBackground;
        private Color captionBackGroundColour;
        /// <summary>
        /// PositionUI adds this upward offset after stepping uiDistance from the target toward the
        /// player.
        /// </summary>
        Vector3 offset =new Vector3(0,1,0);
        float uiDistance = 0.5f;

        PlayerRig playerRig;
        ApplicationUI applicationUI;
        /// <summary>
        /// Update does nothing while false; DisplayCaptions and ShowCaptions set it and
        /// HideCaptions clears it.
        /// </summary>
        bool beingUsed;
        bool visible;
        Vector3 defaultScale;
        Vector3 snapPosition;
        /// <summary>
        /// Last eye-to-snap distance stored by CalculateTextScale; camera-forward placement reuses
        /// it, and it stays zero until CalculateTextScale first runs.
        /// </summary>
        float distance;
        bool isGenericCaption;
        /// <summary>
        /// Fraction of the remaining gap that Update's Lerp covers each frame.
        /// </summary>
        float followSpeed = .1f;

        private Vector2 originalAnchoredPosition;
        private RectTransform rectTransform;

        private void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
            originalAnchoredPosition = rectTransform.anchoredPosition;
            // Passing true lets the search also find a controller on an inactive object.
            CaptionsFontSizeControler = FindObjectOfType<CaptionsFontSizeController>(true);
            // The config value is a percentage, so the fallback of 100 keeps defaultFontSize
            // unchanged.
            UpdateCaptionsFontSize((int)ConfigManager.GetNumber("captionsFontSizeMultiplier", 100));
            CaptionsFontSizeControler.OnCaptionsFontSizeMultiplierChanged.AddListener(UpdateCaptionsFontSize);
        }

        void Start()
        {
            captionBackGroundColour = new Color(0,0,0, captionsBackgroundInitialAlpha);
            captionBackground.color = captionBackGroundColour;
            textField.color = captionColour;
            defaultScale = transform.localScale;
            applicationUI = FindObjectOfType<ApplicationUI>();
            playerRig = Singleton<VR.PlayerRigManager>.Instance.ActiveRig;
            if (Singleton<StepSequencer>.Instance)
            {
                // Any change in the sequencer's graph count hides the caption until something
                // displays it again.
                Singleton<StepSequencer>.Instance.OnGraphCountChange += () =>
                {
                    HideCaptions();
                };
            }
        }

        private void OnDisable()
        {
            CaptionsFontSizeControler.OnCaptionsFontSizeMultiplierChanged.RemoveListener(UpdateCaptionsFontSize);
        }

        private void UpdateCaptionsFontSize(int multiplier)
        {
            // Example: defaultFontSize 36 with multiplier 150 gives 36 * 1.5 = 54.
            float newFontSize = defaultFontSize*(multiplier/100f);
            SetCaptionsFontSize(newFontSize);
        }

        private void SetCaptionsFontSize(float newFontSize)
        {
            textField.fontSize = newFontSize;
        }

        /// <summary>
        /// Empty or null text leaves the previous text in place but still shows the panel; the
        /// captionsBackground config is read again on every call.
        /// </summary>
        public void DisplayCaptions(string textToDisplay, Vector3 positionBetween, bool isGeneric = false, string avatarName = "")
        {
            isGenericCaption = isGeneric;

            if (AppSettings.Features.VR)
            {
                // Uses playerRig from Start, so this must not be called before Start has run.
                PositionUI(playerRig.eyeTarget, positionBetween);
            }

            
            hasCaptionBackground = ConfigManager.GetBool("captionsBackground");
            
            SetCaptionsColours();

            ToggleCaptionsUI(true);
            if (!string.IsNullOrEmpty(textToDisplay))
            {
                // Only non-empty text reaches GetTextToDisplay, which IsGenericCaption needs
                // because it reads the first and last characters.
                textField.text = GetTextToDisplay(textToDisplay, avatarName);
            }

           textField.color = captionColour;
            
            beingUsed = true;
        }

        private string GetTextToDisplay(string textToDisplay, string avatarName)
        {   
            // Checking caption prefix toggle state
            // Checking if the caption is a generic caption
            // Checking to see if the avatar name is not present
            if (string.IsNullOrEmpty(avatarName) || ConfigManager.GetBool("captionsPrefix") == false || IsGenericCaption(textToDisplay))
            {
                return textToDisplay;
            }
            else
            {
                // Example: avatarName "Guide" and text "Hello" give "[Guide] Hello".
                return $"[{avatarName}] {textToDisplay}";
            }
        }
        
        public void ToggleCaptionsBackgroundVisibility(bool state)
        {
            // Only alpha changes; the background's RGB is kept.
            float alpha = state ? captionsBackgroundInitialAlpha : 0f;
            Color backgroundColour = captionBackground.color;
            backgroundColour.a = alpha;
            captionBackground.color = backgroundColour;
        }

        public void SetCaptionsColours()
        {
            if (hasCaptionBackground)
            {
                // Restores the black background at the initial alpha built in Start.
                captionBackground.color = captionBackGroundColour;
            }
            else
            {
                ToggleCaptionsBackgroundVisibility(false);
            }
            textField.color = captionColour;
        }

        private void ToggleCaptionsUI(bool state)
        {
            // Only the background object is toggled, and visible records that state for Update.
            captionBackground.gameObject.SetActive(state);
           visible = state;
        }

        public void HideCaptions()
        {
            ToggleCaptionsUI(false);
            beingUsed = false;
        }
        

        public void ShowCaptions()
        {
            ToggleCaptionsUI(true);
            beingUsed = true;
        }

        void PositionUI(Transform from, Vector3 to)
        {
            // Zeroing y keeps the step horizontal. Example: target (0,0,0) and eye (3,1.6,4) give
            // dir (3,0,4), normalized (0.6,0,0.8), times 0.5 is (0.3,0,0.4), plus offset gives
            // (0.3,1,0.4).
            var dir = from.position - to;
            dir.y = 0;
            snapPosition = to+(dir.normalized * uiDistance) + offset;
            
            if (AppSettings.Features.VR == true)
            {
                // If the snap point is off screen the panel stays put, and Update eases it toward
                // the camera's forward direction instead.
                if (CheckIfTextIsVisible()==true)
                {
                    transform.position = snapPosition;
                }
                CalculateTextScale();
                PositionHelper.UIBillboard(captionBackground.gameObject.transform, playerRig.eyeTarget);
            }
            else
            {
                transform.position = snapPosition;
            }
        }

        void CalculateTextScale()
        {
             distance = Vector3.Distance(playerRig.eyeTarget.position, snapPosition);
            // Example: a distance of 4 gives sqrt 4 = 2, doubling defaultScale.
            transform.localScale = defaultScale*Mathf.Sqrt(distance);
        }
        
        public Vector3 GetGeneralCaptionTargetPosition()
        {
            // Uses the distance stored by the last CalculateTextScale call.
            return playerRig.camera.transform.position + (playerRig.camera.transform.forward * distance);
        }

        public void ResetPositionToOriginal()
        {
            rectTransform.anchoredPosition = originalAnchoredPosition;
        }

        public void Adjust2DPosition(Vector2 newAnchoredPosition)
        {
            rectTransform.anchoredPosition = newAnchoredPosition;
        }

        void Update()
        {
            // Defaults to true when no sequencer exists, and the panel check defaults to false
            // when no ApplicationUI was found.
            var sequenceOutOfModuleContent = Singleton<StepSequencer>.Instance?.InsideContent() ?? true;
            var panelIsOpen = applicationUI?.CheckIfAnyPanelIsOpen() ?? false;
            if (beingUsed)
            {
                // Hide while a panel is open and reshow once none is; when the sequencer flag is
                // false, neither branch changes visibility.
                if (visible && sequenceOutOfModuleContent && panelIsOpen)
                {
                    ToggleCaptionsUI(false);
                }
                else if (!visible && sequenceOutOfModuleContent && !panelIsOpen)
                {
                    ToggleCaptionsUI(true);
                }

                if (AppSettings.Features.VR)
                {
                    // Generic captions jump straight to the camera-forward point without easing
                    // and return early.
                    if (isGenericCaption)
                    {
                        transform.position = playerRig.camera.transform.position + (playerRig.camera.transform.forward * distance);
                        PositionHelper.UIBillboard(captionBackground.gameObject.transform, playerRig.eyeTarget);
                        CalculateTextScale();
                        return;
                    }
                    if (CheckIfTextIsVisible())
                    {
                        // Easing toward snapPosition lets the panel trail behind rather than jump.
                        transform.position = Vector3.Lerp(transform.position, snapPosition, followSpeed);
                        PositionHelper.UIBillboard(captionBackground.gameObject.transform, playerRig.eyeTarget);
                        CalculateTextScale();
                    }
                    else
                    {
                        // When the snap point is not on screen, the panel eases toward the point
                        // at the stored distance along the camera's forward direction.
                        transform.position = Vector3.Lerp(transform.position, playerRig.camera.transform.position + (playerRig.camera.transform.forward * distance), followSpeed);
                        PositionHelper.UIBillboard(captionBackground.gameObject.transform, playerRig.eyeTarget);
                        CalculateTextScale();
                    }
                }
            }
        }

        bool CheckIfTextIsVisible()
        {
            Rect screenBounds = new Rect(0, 0, Screen.width, Screen.height);

            // Convert the world position to screen coordinates

            Vector3 screenPoint = playerRig.camera.WorldToScreenPoint(snapPosition);
            // WorldToScreenPoint also maps points behind the camera onto screen coordinates, so
            // the dot product rejects those.
            bool isInFrontOfCamera = Vector3.Dot(snapPosition - playerRig.camera.transform.position,
                                                playerRig.camera.transform.forward) > 0;
            // Contains tests only the x and y of screenPoint.
            return isInFrontOfCamera && screenBounds.Contains(screenPoint);
        }

        private bool IsGenericCaption(string caption)
        {
            // Example: "[Door opens]" counts as generic, but "[Guide] hi" does not. Throws on an
            // empty string, so callers must pass non-empty text.
            var startsWithSquareBracket = caption[0] == '[';
            var endsWithSquareBracket = caption[^1] == ']';
            return startsWithSquareBracket & endsWithSquareBracket;
        }
    }
}
