/*
 * Drives a camera rig whose local rotation is rebuilt every frame from three parts: a scripted
 * target rotation, a gyroscope offset and a touch or mouse drag offset. A child camera gets its
 * own yaw/pitch offset and field of view on top of that. Scripted calls such as LookAt,
 * SetPositionAndRotation and FramePoints set or tween targetLocalRotation, cameraOffset and the
 * FOV, mostly through DOTween. Update then applies all of them through UpdateCamera.
 * SetUserControlMode chooses which inputs are live, and while LockTarget is true input is ignored
 * and both offsets are tweened back to zero. A non-zero velocity also moves the rig forward each
 * frame.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mibeza.Avatars;
using DG.Tweening;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.EventSystems;
using Avatar = Mibeza.Avatars.Avatar;

namespace Mibeza {
    public class CameraController : MonoBehaviour {
        /// <summary>
        /// Divided by Screen.width in the drag code, so the same drag distance in pixels turns the
        /// view less on wider screens.
        /// </summary>
        public float sensitivity = 5F;
        /// <summary>
        /// The min/max pairs clamp the accumulated drag angles, in degrees: X bounds the yaw total
        /// and Y bounds the pitch total.
        /// </summary>
        public float minimumX = -90F;
        public float maximumX = 90F;
        public float minimumY = -60F;
        public float maximumY = 60F;
        /// <summary>
        /// When true, the drag offset decays toward zero after release instead of staying where the
        /// drag left it.
        /// </summary>
        public bool dragSpringBack = true;
        
        /// <summary>
        /// Looked up among the children in Start when left unassigned; UpdateCamera writes its
        /// rotation every frame, so it must resolve to a camera.
        /// </summary>
        public Camera camera;
        /// <summary>
        /// x is applied as yaw and y as pitch, in degrees, to the child camera only, after the
        /// rig's own rotation.
        /// </summary>
        public Vector2 cameraOffset;

        /// <summary>
        /// Parent-relative base rotation that scripted calls set or tween; the gyro and drag
        /// offsets are multiplied onto it in UpdateCamera.
        /// </summary>
        private Quaternion targetLocalRotation = Quaternion.identity;
        private Quaternion gyroRotation = Quaternion.identity;

        [System.NonSerialized]
        public bool LockTarget = true;

        public RotationAxes axes;
        private bool useGyro;
        private bool useDrag;

        public bool UseGyro { get => useGyro; 
            set {
                    // Switching the gyro either way clears the gyro offset, so an old attitude
                    // does not stay in the composed rotation.
                    Input.gyro.enabled = value;
                    useGyro = value;
                    gyroRotation = Quaternion.identity;
                } 
            }
        
        public bool UseDrag { get => useDrag; 
            set {
                    useDrag = value;
                    // Clearing the offset means a disabled drag stops contributing at once rather
                    // than decaying.
                    dragRotation = Vector3.zero;
                } 
            }
        
        private float rotationY = 0F;
        /// <summary>
        /// Pre-multiplied onto the gyro reading to cancel a stored heading; it is set by
        /// ResetGyroOrientation.
        /// </summary>
        private Quaternion forwardGyroAdjust = Quaternion.identity;
        private Quaternion startGyroAttitudeInverse;
        private bool lockedLastFrame;

        /// <summary>
        /// Euler angles (pitch, yaw, 0) produced by dragging; UpdateCamera applies them last.
        /// </summary>
        private Vector3 dragRotation;
        private float rotationX = 0F;

        private Vector3 targetPos;

        private const float DefaultFOV = 60f;

        // Set pos and look at position
        public void LookAt(Vector3 pos, bool animate) {
            targetPos = pos;
            // The direction is measured from the rig's current position, so moving the rig later
            // does not re-aim it.
            SetTargetDirection((pos - transform.position).normalized, animate);
        }

        public void SetPosition(Vector3 pos) {
            // Zeroing velocity stops the per-frame forward movement in Update after a teleport.
            velocity = 0;
            transform.position = pos;
        }

        public void SetRotation(Vector3 rot) {
            // The vector is read as world euler angles and converted into local space, then applied
            // immediately.
            targetLocalRotation = Quaternion.Inverse(transform.parent.rotation) * Quaternion.Euler(rot);
            UpdateCamera();
        }

        public void SetWorldRotation(Quaternion worldRot) {
            var targetLocalEuler = (Quaternion.Inverse(transform.parent.rotation) * worldRot).eulerAngles;
            // Roll is dropped so the view stays level whatever roll worldRot carried.
            targetLocalEuler.z = 0;
            targetLocalRotation = Quaternion.Euler(targetLocalEuler);
            UpdateCamera();
        }

        public void SetPositionAndRotation(Vector3 worldPosition, Quaternion worldRotation, bool animate) {
            // Target position is converted into the parent's space before being assigned
            // to localPosition.
            var targetLocal = transform.parent.InverseTransformPoint(worldPosition);
            // Despite its name, this holds the rotation relative to the parent, the same space as
            // targetLocalRotation.
            var targetWorldRotation = Quaternion.Inverse(transform.parent.rotation) * worldRotation;
            
            if (animate) {
                // Both tweens last DefaultTransitionTime. The rotation tween only changes
                // targetLocalRotation, which Update applies frame by frame.
                DOTween.To(() => targetLocalRotation, 
                    x => targetLocalRotation = x, 
                    targetWorldRotation.eulerAngles,
                    DefaultTransitionTime);
                DOTween.To(() => transform.localPosition, 
                    x => transform.localPosition = x, 
                    targetLocal,
                    DefaultTransitionTime);
            } else {
                transform.localPosition = targetLocal;
                targetLocalRotation = targetWorldRotation;
                UpdateCamera();
            }
        }
        
        public void Rotate(Vector3 rot, bool animate = false, bool absolute = false) {
            // When animated, the one-second tween ends at rot's rotation as given. Otherwise rot
            // is pre-multiplied onto the current target rotation and applied at once.
            var p = Quaternion.Euler(rot).eulerAngles;
            if (animate) {
                DOTween.To(() => targetLocalRotation, 
                    x => targetLocalRotation = x, 
                    p,
                    1);
            } else {
                targetLocalRotation =  Quaternion.Euler(rot) * targetLocalRotation;
                UpdateCamera();
            }
        }

        void OnDrawGizmos() {
            Gizmos.color = Color.magenta;
            Gizmos.DrawSphere(targetPos, 0.1f);
        }

        // Rotate to a target direction. Should be world space. 
        void SetTargetDirection(Vector3 dir, bool animate = true) {
            // Clearing both offsets makes the target rotation alone decide where the rig points.
            gyroRotation = Quaternion.identity;
            dragRotation = Vector3.zero;

            // The world direction is turned into parent space first; LookRotation then yields a
            // rotation with zero roll.
            var targetEuler = Quaternion.LookRotation(transform.parent.InverseTransformDirection(dir)).eulerAngles;
            if (animate) {
                DOTween.To(() => targetLocalRotation, 
                    x => targetLocalRotation = x, 
                    targetEuler,
                    1);
            } else {
                targetLocalRotation = Quaternion.Euler(targetEuler);
                UpdateCamera();
            }
        }

        /// <summary>
        /// Only the child camera's offset changes here; it reaches the camera on the next
        /// UpdateCamera.
        /// </summary>
        public void SetEyeAngle(float x, float y, bool animate = true) {
            if (animate) {
                DOTween.To(() => cameraOffset, 
                    v => cameraOffset = v, 
                    new Vector2(x,y),
                    DefaultTransitionTime);
            } else {
                cameraOffset = new Vector2(x, y);

            }
        }

        void Start() {
            if (camera == null)
                camera = GetComponentInChildren<Camera>();
            
            // Make the rigid body not change rotation
            if (GetComponent<Rigidbody>())
                GetComponent<Rigidbody>().freezeRotation = true;

            if (useGyro)
                Input.gyro.enabled = true;
        }

        private void UpdateRotationFromGyro() {
            if (!useGyro)
                return;
            // The raw attitude is re-headed by forwardGyroAdjust each frame; while the gyro is off
            // the last offset is kept.
            gyroRotation = forwardGyroAdjust * GetGyro();
        }

        public void ResetGyroOrientation() {
            var currentGyroValue = GetGyro();
            // Only the yaw is cancelled. For example, a reading with yaw 30° gives an adjust of
            // -30°, so the current heading becomes forward and pitch and roll still pass through.
            forwardGyroAdjust = Quaternion.Inverse(Quaternion.Euler(0f,currentGyroValue.eulerAngles.y, 0));
        }

        #region Custom
        private static Quaternion GetGyro() {
            // The raw attitude gets a 90° pitch before it and a 180° roll after it, so it can be
            // used as a camera rotation.
            return Quaternion.Euler(90f, 0, 0) * Input.gyro.attitude * Quaternion.Euler(0, 0, 180);
        }
        
        private void UpdateRotationFromUserDragEvents() {
            if (!useDrag) {
                dragRotation = Vector3.zero;
                return;
            }
            
            // With sensitivity 5 on a 1000 px wide screen, sen is 0.005. The mouse path then gives
            // 5° per unit of axis input and the touch path 0.1° per pixel.
            var sen = sensitivity / Screen.width;
        
            if (useDrag) {
                if (Input.touchCount > 0 || Input.GetMouseButton(0)) {
                    // While a UI element is selected, drag input is skipped and the previous
                    // dragRotation is kept.
                    var x = EventSystem.current.currentSelectedGameObject;
                    if (x != null) {
                        return;
                    }
                    if (axes == RotationAxes.MouseXAndY) {
                        if (Input.touchCount == 0) {
                            // Simulator use mouse
                            rotationX += Input.GetAxis("Mouse X") * sen * 1000;
                            rotationY += Input.GetAxis("Mouse Y") * sen * 1000;
                        } else {
                            // Device use touch
                            if (Input.touches[0].phase == TouchPhase.Began) {
                                // Each new touch starts its accumulated angles from zero.
                                rotationX = rotationY = 0; // reset on begin of touch
                            }
        
                            rotationX += Input.touches[0].deltaPosition.x * sen * 10 * 2;
                            rotationY += Input.touches[0].deltaPosition.y * sen * 10 * 2;
                        }
        
                        rotationY = Mathf.Clamp(rotationY, minimumY, maximumY);
                        rotationX = Mathf.Clamp(rotationX, minimumX, maximumX);

        
                        // The vertical total is negated for pitch, so a positive (upward) drag
                        // tilts the view up.
                        dragRotation = new Vector3(-rotationY,rotationX,0f);
                    } else if (axes == RotationAxes.MouseX) {
                        // In this mode nothing is accumulated: the offset is only this frame's
                        // delta, so the yaw holds only while the pointer is moving.
                        dragRotation = Input.touchCount == 0
                            ? new Vector3(0, Input.GetAxis("Mouse X") * sen * 1000, 0)
                            : new Vector3(0, Input.touches[0].deltaPosition.x * sen * 10 * 2, 0);

                    } else {
                        if (Input.touchCount == 0) {
                            rotationY += Input.GetAxis("Mouse Y") * sen * 1000;
                        } else {
                            rotationY += Input.touches[0].deltaPosition.y * sen * 10 * 2;
                        }
        
                        rotationY = Mathf.Clamp(rotationY, minimumY, maximumY);

                        // Yaw is taken from the rig's current local yaw, and only pitch comes from
                        // the drag.
                        dragRotation = new Vector3(-rotationY,transform.localEulerAngles.y, 0f);
                    }
                } else {
                    rotationY = 0;
                    rotationX = 0;
                    
                    // Yaw above 180° is wrapped to its negative form so the decay goes back the
                    // short way. With spring-back, 0.97 per frame leaves about 16% of the offset
                    // after 60 frames.
                    if (dragRotation.y > 180) dragRotation += new Vector3(0,-360,0);
                    if (dragSpringBack)
                        dragRotation *= 0.97f;
                }
                
        
            }
        }
        #endregion
        
        public void SetVelocity(float velocity) {
            // The value is in world units per second along the rig's forward axis; see Update.
            this.velocity = velocity;
        }
        void Update() {
            // On unlocking, both offsets are cleared at once so input starts from the target
            // rotation.
            if (!LockTarget && lockedLastFrame) {
                gyroRotation = Quaternion.identity;
                dragRotation = Vector3.zero;
                lockedLastFrame = false;
            }
            if (LockTarget && !lockedLastFrame) {
                // On locking, both offsets ease to zero over one second rather than snapping.
                DOTween.To(() => gyroRotation.eulerAngles, 
                    x => gyroRotation.eulerAngles = x, 
                    Vector3.zero,
                    1);
                DOTween.To(() => dragRotation, 
                    x => dragRotation = x, 
                    Vector3.zero,
                    1);
                lockedLastFrame = true;
            }
            
            if (!LockTarget) {
                UpdateRotationFromUserDragEvents();
                UpdateRotationFromGyro();
            }

            // Movement pauses while AppSettings.SoftPaused is set, without losing the velocity.
            if (velocity != 0 && !AppSettings.SoftPaused) {
                transform.position += transform.forward * (velocity * Time.deltaTime);
            }
            UpdateCamera();
        }

        private void UpdateCamera() {
            // Each factor applies in the frame of the one before it: gyro relative to the target
            // rotation, then drag relative to both.
            transform.localRotation = targetLocalRotation * gyroRotation * Quaternion.Euler(dragRotation);
            camera.transform.localRotation = Quaternion.Euler(cameraOffset.y, cameraOffset.x, 0);
        }

        CameraControlMode currentMode;

        public const float DefaultTransitionTime = 0.7f;

        private float velocity;

        /// <summary>
        /// Aims the rig, sets the eye pitch to verticalDisplacement and changes the FOV. Without
        /// animation, the extra UpdateCamera applies the new eye angle straight away.
        /// </summary>
        public void LookAt(Vector3 pos, float fov = DefaultFOV, float verticalDisplacement = 0f, bool animate = true) {
            LookAt(pos, animate);
            SetEyeAngle(0f, verticalDisplacement, animate);
            SetFOV(fov, animate);
            if(!animate) UpdateCamera();
        }


        
        public void LookAt(Avatar avatar, float fov = DefaultFOV, float verticalDisplacement = 0f, bool animate=true) {
            LookAt(avatar.HeadTransform.position, fov, verticalDisplacement,animate);
        }

        public void ResetToDefault() {
            // The gyro and drag offsets are left untouched, so UpdateCamera still layers them on
            // the reset rotation.
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            targetLocalRotation = Quaternion.identity;
            SetEyeAngle(0, 0, false);
            SetFOV(DefaultFOV,false);
            UpdateCamera();
        }

        public void SetFOV(float fov, bool animate = true) {
            if (animate) {
                // This is DOTween's camera shortcut; the FOV changes over DefaultTransitionTime.
                camera.DOFieldOfView(fov, DefaultTransitionTime);
            } else {
                camera.fieldOfView = fov;
            }
        }

        public void SetUserControlMode(CameraControlMode mode) {
            currentMode = mode;
            // None locks the target; Gyro and Drag each enable one input and GyroAndDrag enables
            // both. Spring-back is turned off only for GyroAndDrag.
            LockTarget = mode == CameraControlMode.None;

            UseGyro = mode == CameraControlMode.Gyro || mode == CameraControlMode.GyroAndDrag;
            UseDrag = mode == CameraControlMode.Drag || mode == CameraControlMode.GyroAndDrag;
            dragSpringBack = mode != CameraControlMode.GyroAndDrag;

        }

        public CameraControlMode GetLookAtControl() {
            return currentMode;
        }

        /// <summary>
        /// Selects which drag axes UpdateRotationFromUserDragEvents reads.
        /// </summary>
        public enum RotationAxes {
            MouseXAndY = 0,
            MouseX = 1,
            MouseY = 2
        }

        public void FrameAvatarsUsingFOV(Avatar[] avatars, bool animateTransition = false, float margin = 0.5f) {
            if (avatars.Length == 0) {
                Debug.LogWarning("Tried to frame no avatars - ignoring");
                return;
            }
            if (avatars.Length == 1) {
                // A single avatar gets a fixed 45° FOV and 7° eye pitch, using that overload's
                // default animation.
                LookAt(avatars[0].HeadTransform.position, 45, 7);
            } else {
                FramePoints(avatars.Select(avatar => avatar.HeadTransform.position).ToArray(), animateTransition, margin);
            }
        }

        public void FramePoints(IEnumerable<Vector3> points, bool animateTransition, float margin = 0.5f) {
            // With no points, only the eye angle and FOV are reset; the rotation is left as it
            // was.
            if(points == null || !points.Any()) {
                SetEyeAngle(0f, 0f, animateTransition);
                SetFOV(DefaultFOV,animateTransition);
                return;
            }

            Vector3 center = Vector3.zero;
            foreach (var point in points) {
                center += point;
            } 
            // The center is the plain average of the points.
            center *= 1f / points.Count();

            //calculate the furthest away point away from the center
            float distance = 0;
            foreach (var point in points) {
                float pointDistance = Vector3.Distance(center, point);
                if (pointDistance > distance) {
                    distance = pointDistance;
                }
            }

            // The widest span around the center is widened by dividing by margin, then divided by
            // aspect to become a height for Unity's vertical FOV. For example, two heads 1 m apart
            // with margin 0.5 and aspect 1.6 give x = 1.25.
            float x = (distance * 2) / margin / camera.aspect;  //2x distance to center of furthest point
            float d = Vector3.Distance(transform.position, center); //distance camera to center

            // Continuing the example, with d = 1 this gives 2·atan(0.625) ≈ 64°. With d = 3 it
            // gives about 23.5°, which is raised to the 32° floor.
            float newFOV = Mathf.Max(32f, 2 * Mathf.Atan(x * 0.5f / d) * Mathf.Rad2Deg); // very low values start being confusing

            LookAt(center, newFOV, 7f, animateTransition);
        }
    }

}
