// Stand-in for UnityEngine.InputSystem.UI's InputSystemUIInputModule (engine stand-in): keeps its settings and action references.
namespace UnityEngine.InputSystem.UI
{
    public enum UIPointerBehavior
    {
        SingleMouseOrPenButMultiTouchAndTrack,
        AllPointersAsIs
    }

    /// <summary>
    /// Nothing in this class reads these settings or action references, unlike Unity's module,
    /// which uses them to drive UI events.
    /// </summary>
    public class InputSystemUIInputModule : MonoBehaviour
    {
        public enum CursorLockBehavior
        {
            OutsideScreen
        }

        public InputActionAsset actionsAsset { get; set; }
        public float moveRepeatDelay { get; set; } = 0.5f;
        public float moveRepeatRate { get; set; } = 0.1f;
        public bool deselectOnBackgroundClick { get; set; } = true;
        public UIPointerBehavior pointerBehavior { get; set; }
        public CursorLockBehavior cursorLockBehavior { get; set; }
        public Transform xrTrackingOrigin { get; set; }
        public InputActionReference point { get; set; }
        public InputActionReference leftClick { get; set; }
        public InputActionReference middleClick { get; set; }
        public InputActionReference rightClick { get; set; }
        public InputActionReference scrollWheel { get; set; }
        public InputActionReference move { get; set; }
        public InputActionReference submit { get; set; }
        public InputActionReference cancel { get; set; }
        public InputActionReference trackedDevicePosition { get; set; }
        public InputActionReference trackedDeviceOrientation { get; set; }
    }
}
