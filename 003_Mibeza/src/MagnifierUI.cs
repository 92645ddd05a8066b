/*
 * Popup panel for the magnifier controls. Awake deactivates it. Show activates it and sets the
 * Open trigger. Hide sets Close and does not deactivate it. Start runs on the first activation: it
 * finds the Magnifier in the scene and wires the zoom and lens buttons. After each zoom change,
 * the label and the zoom buttons are refreshed from Magnifier.CurrentZoom. When the screen-reader
 * setting is on, opening and closing the panel play announcements.
 */
using Mibeza;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MagnifierUI : MonoBehaviour, IHideable
{
    [Header("Magnifier UI")]
    [SerializeField]
    private Button zoomIn;
    [SerializeField]
    private Button zoomOut;
    [SerializeField]
    private Button hideLens;
    [SerializeField]
    private Button smallLens;
    [SerializeField]
    private Button largeLens;
    [SerializeField]
    private TextMeshProUGUI currentZoom;
    private Magnifier magnifier;
    private const string SCREEN_READER_KEY = "screenReader";
    private static readonly int OpenTriggerID = Animator.StringToHash("Open");
    private static readonly int CloseTriggerID = Animator.StringToHash("Close");
    
    /// <summary>
    /// Follows activeInHierarchy, so after Hide the panel still counts as visible until its object
    /// is deactivated.
    /// </summary>
    public bool Visible => gameObject.activeInHierarchy;
    
    public void Show(Action onComplete = null)
    {
        gameObject.SetActive(true);

        Animator animator = GetComponent<Animator>();
        if (animator)
        {
            animator.SetTrigger(OpenTriggerID);
        }

        if (ConfigManager.GetBool(SCREEN_READER_KEY, false))
        {
            Announcements.PlayAnnouncement(Announcements.AnnouncementType.PopupAppear);
        }

        // onComplete runs right away, not after the open animation ends.
        onComplete?.Invoke();
    }

    public void Hide(Action onComplete = null)
    {
        Animator animator = GetComponent<Animator>();

        if (animator)
        {
            // Clearing a pending Open trigger stops it from firing after Close when Hide follows
            // Show quickly.
            animator.ResetTrigger(OpenTriggerID);
            animator.SetTrigger(CloseTriggerID);
        }

        if (ConfigManager.GetBool(SCREEN_READER_KEY, false))
        {
            Announcements.PlayAnnouncement(Announcements.AnnouncementType.PopupClose);
        }

        onComplete?.Invoke();
        // Clears the UI selection so no button on the closing panel stays selected.
        UnityEngine.EventSystems.EventSystem.current?.SetSelectedGameObject(null);
    }

    private void Awake()
    {
        gameObject.SetActive(false);
    }

    void Start()
    {
        // FindObjectOfType ignores inactive objects, so a deactivated Magnifier is not found, and
        // the refresh methods then return early.
        magnifier = FindObjectOfType<Magnifier>();

        zoomIn.onClick.AddListener(ZoomIn);
        zoomOut.onClick.AddListener(ZoomOut);
        hideLens.onClick.AddListener(HideLens);
        smallLens.onClick.AddListener(SmallLens);
        largeLens.onClick.AddListener(LargeLens);

        UpdateZoomButtonsState();
        UpdateZoomText();
    }

    /// <summary>
    /// On the first Show this runs before Start, while magnifier is still null, which the null
    /// checks in both refresh methods handle.
    /// </summary>
    private void OnEnable()
    {
        UpdateZoomText();
        UpdateZoomButtonsState();
    }

    private void ZoomIn()
    {
        magnifier.UpdateZoom(1);
        UpdateZoomText();
        UpdateZoomButtonsState();
    }

    private void ZoomOut()
    {
        magnifier.UpdateZoom(-1);
        UpdateZoomText();
        UpdateZoomButtonsState();
    }

    private void HideLens()
    {
        magnifier.ToggleLens(false);
    }

    private void SmallLens()
    {
        magnifier.UpdateLensSize(Magnifier.LensSize.Small);
    }

    private void LargeLens()
    {
        magnifier.UpdateLensSize(Magnifier.LensSize.Large);
    }

    private void UpdateZoomText()
    {
        if (!magnifier)
        {
            return;
        }
        // A zoom of 2 shows "200%".
        currentZoom.text = (magnifier.CurrentZoom * 100).ToString() + "%";
    }

    private void UpdateZoomButtonsState()
    {
        if (!magnifier)
        {
            return;
        }
        // At zoom 1 zoom-out is disabled, and at 4 zoom-in is disabled. These bounds match the
        // clamp in Magnifier.UpdateZoom.
        zoomOut.interactable = magnifier.CurrentZoom > Magnifier.minMagnifierZoom;
        zoomIn.interactable = magnifier.CurrentZoom < Magnifier.maxMagnifierZoom;
    }
}
