/*
 * Places a UI object either in world space relative to the active player rig or in camera space,
 * sized so its canvases map onto screen pixels. SetPosition picks the path: world space whenever
 * VR is on or csPivot is WorldSpace, and camera space otherwise. Placement runs on enable (unless
 * the UI follows the user), on every rig recenter, and from LateUpdate while locked to the camera
 * outside VR or following the user in VR. The world space path can also attach CurvedUI settings
 * to the canvases once, which curveUIAdded tracks.
 */
using Mibeza.Utility;
using Mibeza.VR;
using CurvedUI;
using UnityEngine;

namespace Mibeza.UI
{
    public class PositionForUser : MonoBehaviour
    {
        /// <summary>
        /// Screen anchor for camera space layout. WorldSpace sends SetPosition down the world space
        /// path instead.
        /// </summary>
        public enum CSPivot
        {
            Center,
            Bottom,
            Left,
            Right,
            Top,
            TopLeft,
            WorldSpace,
            TopRight,
            BottomLeft,
            BottomRight
        }

        /// <summary>
        /// Reference point for world space placement. SetWorldSpacePosition shows how each value is
        /// resolved.
        /// </summary>
        public enum Pivot
        {
            EyeTransform,
            RigEyeLevel,
            RigTransform
        }

        [SerializeField] [Header("World Space")] private Pivot pivot = Pivot.RigEyeLevel;
        [SerializeField] private bool lookAtUser = true;
        /// <summary>
        /// Offset in the pivot's local frame, rotated by the pivot rotation before it is added. It
        /// is ignored when useDefaultPosition is set, and defaultOffsetFromPivot is used instead.
        /// </summary>
        [SerializeField] private Vector3 offsetFromPivot = new Vector3(0, -0.2f, 0.55f);
        private readonly Vector3 defaultOffsetFromPivot = new Vector3(0, -0.2f, 0.55f);
        [SerializeField] private bool addCurvedUI = true;
        [SerializeField] private bool useDefaultPosition = false;

        /// <summary>
        /// Camera space offset from the camera. Its z is the viewing distance and is pushed just
        /// past the near clip plane when it is smaller than that plane.
        /// </summary>
        [SerializeField] private Vector3 offset = new Vector3(0, 0, 0.45f);
        [SerializeField] private bool followUser = false;

        [SerializeField]
        [Tooltip("How much the UI should lag behind the user's head movement. 0 = no lag, 1 = full lag.")]
        private bool followLag = false;

        [SerializeField] private bool lockToCamera = true;
        [SerializeField] private float scale = 1;
        [SerializeField] private bool resizeAllChildren = true;

        [SerializeField] [Header("Camera Space")]
        private CSPivot csPivot = CSPivot.WorldSpace;

        [SerializeField] private bool fillX = false;
        [SerializeField] private bool fillY = false;

        /// <summary>
        /// Reference canvas resolution. The factor scales it so a canvas of this size fits the
        /// screen at the smaller of the width and height ratios.
        /// </summary>
        private const float RefWidth = 1024f;
        private const float RefHeight = 576f; //Should preferable have the same aspect ratios as the users screen
        private const float MinimumUIHeight = 1f;
        /// <summary>
        /// Fraction of the remaining distance and rotation covered on each SetPosition call when
        /// followLag is on.
        /// </summary>
        private const float FollowLagAmount = 0.1f;

        /// <summary>
        /// Set after the first CurvedUI pass so components are added only once, until
        /// ReInitiatedCurvedUI clears it.
        /// </summary>
        private bool curveUIAdded = false;

        void Start()
        {
            // Re-places the UI whenever the active rig recenters. The matching unsubscribe is in
            // OnDestroy.
            if (PlayerRigManager.Instance)
            {
                PlayerRig rig = PlayerRigManager.Instance.ActiveRig;
                rig.OnRecenter += SetPosition;
            }
        }

        //Always update the position when the object becomes active
        public void OnEnable()
        {
            // A following UI is placed every frame by LateUpdate, so only static UI needs placing
            // here.
            if (!followUser)
            {
                SetPosition();
            }
        }

        private void OnDestroy()
        {
            // Unsubscribes so a later recenter does not call SetPosition on a destroyed component.
            if (PlayerRigManager.IsInstantiated)
            {
                PlayerRig rig = PlayerRigManager.Instance.ActiveRig;
                rig.OnRecenter -= SetPosition;
            }
        }

        private void SetWorldSpacePosition()
        {
            if (!PlayerRigManager.Instance.ActiveRig)
            {
                return;
            }

            Transform camTransform = PlayerRigManager.Instance.ActiveRig.EyeTransform;
            Transform rigTransform = PlayerRigManager.Instance.ActiveRig.RootTransform;
            Vector3 pivotPos = Vector3.zero;
            Quaternion pivotRotation = Quaternion.identity;

            switch (pivot)
            {
                case Pivot.EyeTransform:
                    pivotPos = camTransform.position;
                    pivotRotation = camTransform.rotation;
                    break;
                case Pivot.RigTransform:
                    pivotPos = rigTransform.position;
                    pivotRotation = rigTransform.rotation;
                    break;
                case Pivot.RigEyeLevel:
                    // Uses the rig's position and rotation but raises the point to eye height.
                    // Head turns and tilts do not move the UI, while its height still tracks the
                    // user.
                    pivotPos = rigTransform.position + Vector3.up * (camTransform.position.y - rigTransform.position.y);
                    pivotRotation = rigTransform.rotation;
                    break;
            }

            // The offset is rotated into the pivot's frame. For example, (0, -0.2, 0.55) under a
            // rig turned 90° about Y becomes about (0.55, -0.2, 0).
            Vector3 worldOffset = pivotRotation * (useDefaultPosition ? defaultOffsetFromPivot : offsetFromPivot);
            Vector3 currentPosition = transform.position;
            Quaternion currentRotation = transform.rotation;
            Vector3 targetPosition = pivotPos + worldOffset;

            if (!followLag)
            {
                transform.position = targetPosition;
                transform.rotation = pivotRotation;
            }
            else
            {
                // Moves 10% of the remaining way on each call, so repeated LateUpdate calls ease
                // toward the target instead of snapping to it.
                transform.position = Vector3.Lerp(currentPosition, targetPosition, FollowLagAmount);
                transform.rotation = Quaternion.Lerp(currentRotation, pivotRotation, FollowLagAmount);
            }

            if (lookAtUser)
            {
                // Turns the UI to face the pivot point, which overrides the rotation set just
                // above.
                PositionHelper.UIBillboard(transform, pivotPos);
            }

            AddCurvedUIComponent();
        }

        private void SetCameraSpacePosition()
        {
            if (!PlayerRigManager.IsInstantiated || !PlayerRigManager.Instance.ActiveRig)
            {
                return;
            }

            // Camera space uses CameraTransform, while world space uses EyeTransform.
            Transform camTransform = PlayerRigManager.Instance.ActiveRig.CameraTransform;
            Canvas[] canvases;

            if (resizeAllChildren)
            {
                canvases = gameObject.GetComponentsInChildren<Canvas>(true);
            }
            else
            {
                // Only the first Canvas found is laid out here. With resizeAllChildren, every
                // child Canvas is laid out.
                canvases = new Canvas[] { gameObject.GetComponentInChildren<Canvas>(true) };
            }

            var cam = PlayerRigManager.Instance.ActiveRig.camera;

            Vector3 localOffset = offset;

            if (AppSettings.Platform == AppSettings.Platforms.IOS)
            {
                // On iOS, a Bottom-anchored UI keeps an offset y of at least 0.005.
                if (localOffset.y < 0.005f && csPivot == CSPivot.Bottom)
                {
                    localOffset.y = 0.005f;
                }
            }

            if (offset.z < cam.nearClipPlane)
            {
                localOffset.z = cam.nearClipPlane + 0.001f;
            }

            var distance = localOffset.magnitude;
            var screenWidth = ScreenSizeReporter.Width;
            var screenHeight = ScreenSizeReporter.Height;

            // World height of one screen pixel at this distance. For example, offset (0, 0, 0.45),
            // a 60° FOV and a 1920x1080 screen give 2 * 0.45 * tan 30° ≈ 0.52 units of visible
            // height, or about 0.00048 per pixel. The factor is then min(1080/576, 1920/1024) =
            // 1.875.
            var unitScreenHeight = 2.0f * distance * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad) / screenHeight;
            var factor = Mathf.Min(screenHeight / RefHeight, screenWidth / RefWidth);

            foreach (Canvas canvas in canvases)
            {
                RectTransform rT = canvas.GetComponent<RectTransform>();
                Vector3 pivotPos = Vector3.zero;
                Vector3 canvasCsOffset = localOffset;
                pivotPos = camTransform.position;
                Vector2 canvasSize = rT.sizeDelta;

                // Each edge anchor shifts the offset by half the screen's unused pixels, converted
                // to world units. For example, a 400 px wide canvas anchored Right on a 1920 px
                // screen moves (1920 - 400 * 1.875) * 0.5 * 0.00048 ≈ 0.28 units right.
                switch (csPivot)
                {
                    case CSPivot.Center:
                        canvasCsOffset = localOffset;
                        break;
                    case CSPivot.Right:
                        canvasCsOffset = localOffset + Vector3.right * (screenWidth - canvasSize.x * factor) * 0.5f *
                            unitScreenHeight;
                        break;
                    case CSPivot.TopRight:
                        canvasCsOffset = localOffset + Vector3.right * (screenWidth - canvasSize.x * factor) * 0.5f *
                            unitScreenHeight;
                        canvasCsOffset += Vector3.up * (screenHeight - canvasSize.y * factor) * 0.5f * unitScreenHeight;
                        break;
                    case CSPivot.TopLeft:
                        canvasCsOffset = localOffset + Vector3.left * (screenWidth - canvasSize.x * factor) * 0.5f *
                            unitScreenHeight;
                        canvasCsOffset += Vector3.up * (screenHeight - canvasSize.y * factor) * 0.5f * unitScreenHeight;
                        break;
                    case CSPivot.Left:
                        canvasCsOffset = localOffset + Vector3.left * (screenWidth - canvasSize.x * factor) * 0.5f *
                            unitScreenHeight;
                        break;
                    case CSPivot.Bottom:
                        canvasCsOffset = localOffset + Vector3.down * (screenHeight - (canvasSize.y - 1) * factor) *
                            0.5f * unitScreenHeight;
                        break;
                    case CSPivot.Top:
                        canvasCsOffset = localOffset + Vector3.up * (screenHeight - canvasSize.y * factor) * 0.5f *
                            unitScreenHeight;
                        break;
                    case CSPivot.BottomRight:
                        canvasCsOffset = localOffset + Vector3.right * (screenWidth - canvasSize.x * factor) * 0.5f *
                            unitScreenHeight;
                        canvasCsOffset += Vector3.down * (screenHeight - canvasSize.y * factor) * 0.5f *
                                          unitScreenHeight;
                        break;
                    case CSPivot.BottomLeft:
                        canvasCsOffset = localOffset + Vector3.left * (screenWidth - canvasSize.x * factor) * 0.5f *
                            unitScreenHeight;
                        canvasCsOffset += Vector3.down * (screenHeight - canvasSize.y * factor) * 0.5f *
                                          unitScreenHeight;
                        break;
                }

                Vector3 worldOffset = camTransform.rotation * canvasCsOffset;

                // The object's own transform is set for every canvas in turn, so with several
                // canvases the last one's anchor offset decides where the object sits.
                transform.position = pivotPos + worldOffset;
                transform.rotation = camTransform.rotation;

                if (fillX)
                {
                    // Stretches the canvas to the full screen in reference units. For example,
                    // 1920 / 1.875 = 1024.
                    canvasSize.x = Mathf.Ceil(screenWidth / factor);
                }

                if (fillY)
                {
                    canvasSize.y = Mathf.Ceil(screenHeight / factor);
                }

                // One canvas unit spans factor screen pixels. For example, 0.00048 * 1.875 ≈
                // 0.0009 world units, multiplied by the user's scale.
                rT.localScale = Vector3.one * unitScreenHeight * factor * scale;
                rT.sizeDelta = canvasSize;
            }
        }

        public void SetPosition()
        {
            // A disabled component still receives recenter events, and this check ignores them.
            if (!enabled)
            {
                return;
            }

            if (AppSettings.Features.VR || csPivot == CSPivot.WorldSpace)
            {
                SetWorldSpacePosition();
            }
            else
            {
                SetCameraSpacePosition();
            }
        }

        /// <summary>
        /// Changes the screen anchor and lays out at once. It does nothing in VR and, unlike the
        /// other SetPosition, does not check enabled.
        /// </summary>
        public void SetPosition(CSPivot pivot)
        {
            if (AppSettings.Features.VR)
            {
                return;
            }

            csPivot = pivot;
            SetCameraSpacePosition();
        }

        void LateUpdate()
        {
            // && binds tighter than ||. Outside VR the UI tracks while lockToCamera is on, and in
            // VR while followUser is on.
            if (!AppSettings.Features.VR && lockToCamera || AppSettings.Features.VR && followUser)
            {
                SetPosition();
            }
        }

        private void AddCurvedUIComponent()
        {
            if (!addCurvedUI)
            {
                return;
            }

            if (curveUIAdded)
            {
                return;
            }

            // Inactive children are included so hidden canvases get curved as well.
            var allCanvases = new System.Collections.Generic.List<Canvas>(gameObject.GetComponentsInChildren<Canvas>(true));

            if (gameObject.GetComponent<Canvas>() != null)
            {
                allCanvases.Add(gameObject.GetComponent<Canvas>());
            }

            for (var i = 0; i < allCanvases.Count; i++)
            {
                CurvedUISettings curvedUISettings = allCanvases[i].gameObject.AddComponentIfMissing<CurvedUISettings>();
                // The curve angle follows canvas width. For example, an 800 unit wide canvas gets
                // 80°.
                curvedUISettings.Angle = Mathf.RoundToInt(curvedUISettings.GetComponent<RectTransform>().rect.width / 10f);
                curvedUISettings.Quality = 3;
                curvedUISettings.AddEffectToChildren();
            }

            curveUIAdded = true;
        }

        public void ReInitiatedCurvedUI()
        {
            // Outside VR the flag is left as it is and nothing is re-added.
            if (!AppSettings.Features.VR)
            {
                return;
            }

            curveUIAdded = false;
            AddCurvedUIComponent();
        }
    }
}
