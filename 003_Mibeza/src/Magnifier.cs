/*
 * A screen magnifier for non-VR builds. A second camera copies the active rig camera's pose and
 * field of view into a render texture, which is shown in a RawImage inside a lens that follows the
 * pointer. On VR, Awake deactivates the object. Otherwise Awake hides the lens and registers for
 * commands, and MagnifierToggle or ToggleMagnifier switches the magnifier on and off. Zoom scales
 * the RawImage between 1 and 4. Each active frame, Update moves the lens to the pointer and
 * offsets the image so the magnified area under the pointer appears in the lens. MagnifierUI calls
 * the public zoom and lens methods.
 */
using Mibeza;
using Mibeza.VR;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Mibeza.Utility;

public class Magnifier : MonoBehaviour, ICommand
{
    [SerializeField]
    private MagnifierUI magnifierUI;
    [SerializeField]
    private Camera magnifierCamera;
    [SerializeField]
    private RawImage outputRawImage;
    [SerializeField]
    private RectTransform outputRawImageRectTransform;
    [SerializeField]
    private RectTransform lensRectTransform;
    [SerializeField]
    private GameObject lensHolder;
    [SerializeField]
    private RectTransform lens;
    private Camera mainCamera;
    private float currentZoom;
    private bool magnifierActive;
    /// <summary>
    /// Set to this only in Init, so OnDestroy unregisters only on builds that ran Init.
    /// </summary>
    private ICommand commandReceiver;
    private InputAction pointAction;

    public const int minMagnifierZoom = 1;
    public const int maxMagnifierZoom = 4;
    private const float zoomIncrement = 1f;
    private const string UIMapName = "UI";
    private const string UIPointerActionName = "point";
    public enum LensSize { Small, Large }     // represents the user's settings for the lens size
    /// <summary>
    /// Lens sizes in the lens RectTransform's units, both in a 3:2 ratio.
    /// </summary>
    private Vector2 smallSize = new Vector2(600f, 400f);
    private Vector2 largeSize = new Vector2(900f, 600f);

    public float CurrentZoom => currentZoom;

    public void ToggleMagnifier(bool state)
    {
        if (state)
        { EnableMagnifier(); }
        else
        { DisableMagnifier(); }
    }

    public void UpdateLensSize(LensSize lensSize)
    {
        switch (lensSize)
        {
            case LensSize.Small:
                lens.sizeDelta = smallSize;
                break;
            case LensSize.Large:
                lens.sizeDelta = largeSize;
                break;
            default:
                break;
        }
        // Choosing a size also shows the lens, so it brings back a lens hidden through
        // ToggleLens(false).
        ToggleLens(true);
    }

    public void ToggleLens(bool state)
    {
        lensHolder.SetActive(state);
    }

    public void UpdateZoom(int direction)
    {
        currentZoom += direction * zoomIncrement;
        // From zoom 4, another +1 gives 5, which is clamped back to 4. The same factor scales all
        // three axes.
        currentZoom = Mathf.Clamp(currentZoom, minMagnifierZoom, maxMagnifierZoom);
        var vector = new Vector3(currentZoom, currentZoom, currentZoom);
        outputRawImageRectTransform.localScale = vector;
    }

    private void ResetLens()
    {
        currentZoom = minMagnifierZoom;
        outputRawImageRectTransform.localScale = Vector3.one;
        // Goes through UpdateLensSize, so resetting also makes the small lens visible.
        UpdateLensSize(LensSize.Small);
    }

    private void OnDestroy()
    {
        if (commandReceiver != null)
        {
            commandReceiver.UnregisterCommandReceiver();
        }
    }

    private void Awake()
    {
        if (AppSettings.Features.VR)
        {
            gameObject.SetActive(false);
        }
        else
        {
            Init();
        }
    }

    private void Init()
    {
        ToggleLens(false);
        commandReceiver = this;
        commandReceiver.RegisterCommandReceiver();

        // The magnifier camera stays off until the magnifier is enabled, so it renders nothing
        // while unused.
        magnifierCamera.gameObject.SetActive(false);
    }

    private void EnableMagnifier()
    {
        mainCamera = Singleton<PlayerRigManager>.Instance.ActiveRig.camera;
        magnifierCamera.gameObject.SetActive(true);

        int captureWidth = mainCamera.scaledPixelWidth;
        int captureHeight = mainCamera.scaledPixelHeight;

        // Matches the main camera's scaled pixel size, and the RawImage below gets the same size,
        // so zoom 1 shows the scene at screen scale. The 0 argument requests no depth buffer.
        // Every enable creates a fresh texture.
        RenderTexture renderTexture = new RenderTexture(captureWidth, captureHeight, 0);

        magnifierCamera.fieldOfView = mainCamera.fieldOfView;
        magnifierCamera.targetTexture = renderTexture;

        outputRawImage.texture = renderTexture;
        outputRawImageRectTransform.sizeDelta = new Vector2(captureWidth, captureHeight);


        ResetLens();

        InputActionMap actionMap = InputSystem.GetInputSystemUIInputModule().actionsAsset.FindActionMap(UIMapName, false);
        // Pointer positions come from the "point" action in the UI map of the current UI input
        // module.
        pointAction = actionMap.FindAction(UIPointerActionName, false);


        magnifierUI.Show();
        magnifierActive = true;
    }

    private void DisableMagnifier()
    {
        magnifierActive = false;
        ToggleLens(false);

        magnifierUI.Hide();

        magnifierCamera.gameObject.SetActive(false);
    }

    private void Update()
    {
        if (!magnifierActive)
        {
            return;
        }

        Vector2 pointerPosition = pointAction.ReadValue<Vector2>();
        // The lens is placed directly at the raw pointer position.
        lensRectTransform.position = pointerPosition;

        float hWidth = lens.sizeDelta.x / 2;
        float hHeight = lens.sizeDelta.y / 2;
        // Shifts the scaled pointer position to hWidth. Example: small lens (hWidth 300), zoom 2,
        // pointer x 500 gives diffX = -1000 + 300 = -700.
        float diffX = -pointerPosition.x * currentZoom + hWidth;
        float diffY = -pointerPosition.y * currentZoom + hHeight;
        // Keeps the image from sliding past its own edges. For a 1920-wide image at zoom 2, min_x
        // = -(3840 - 300) = -3540 and max_x = 300, so -700 is kept as is.
        float min_x = -(outputRawImageRectTransform.sizeDelta.x * currentZoom - hWidth);
        float max_x = hWidth;
        float x = Mathf.Clamp(diffX, min_x, max_x);
        float min_y = -(outputRawImageRectTransform.sizeDelta.y * currentZoom - hHeight);
        float max_y = hHeight;
        float y = Mathf.Clamp(diffY, min_y, max_y);
        outputRawImageRectTransform.anchoredPosition = new Vector2(x, y);

        // Pose and field of view are copied every frame, so the magnified view follows camera
        // movement.
        magnifierCamera.transform.position = mainCamera.transform.position;
        magnifierCamera.transform.rotation = mainCamera.transform.rotation;
        magnifierCamera.fieldOfView = mainCamera.fieldOfView;
    }

    public void Invoke(Command command)
    {
        // Other commands are ignored. The toggle picks its direction from magnifierActive.
        if (command == Command.MagnifierToggle)
        {
            if (!magnifierActive)
            {
                EnableMagnifier();
            }
            else
            {
                DisableMagnifier();
            }
        }
    }
}
