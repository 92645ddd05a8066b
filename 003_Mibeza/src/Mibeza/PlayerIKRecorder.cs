/*
 * Records and replays the head and hand poses of a VRIK-driven avatar. While recording, LateUpdate
 * samples the solver's head and arm targets at captureFPS into a CaptureSession of time-stamped
 * CaptureFrames. While playing, it advances playbackTime, finds the recorded frames on either side
 * of it, interpolates between them and writes the result onto separate playback targets that
 * PrepareForPlayback attaches to the solver. Sessions can be saved to and loaded from JSON under
 * the streaming assets folder, or loaded from bytes or an existing object, and
 * CleanUpAfterPlayback reattaches the targets captured at StartRecording.
 */
using Mibeza.Audio;
using Mibeza.Avatars;
using RootMotion.FinalIK;
using System;
using System.Collections.Generic;
using System.IO;
using Mibeza.Utility;
using UnityEngine;
using Mibeza.VR;

namespace Mibeza
{
    /// <summary>
    /// A world-space position and rotation of one tracked transform, held in the serializable float
    /// structs below.
    /// </summary>
    [Serializable]

    public class PointerCaptureFrame
    {
        public SerializableVector3 position;
        public SerializableQuaternion rotation;

        /// <summary>
        /// Leaves both structs at their default values; Lerp fills them in afterwards.
        /// </summary>
        public PointerCaptureFrame()
        {
        }

        /// <summary>
        /// Because position and rotation are struct fields of this class, FromVector3 and
        /// FromQuaternion fill them in place without creating them first.
        /// </summary>
        public PointerCaptureFrame(Transform t)
        {
            position.FromVector3(t.position);
            rotation.FromQuaternion(t.rotation);
        }

        /// <summary>
        /// Blends two poses by t. Position is blended linearly and rotation through
        /// Quaternion.Lerp, and both clamp t to 0..1. Example: t = 0.25 between positions (0,0,0)
        /// and (4,0,0) gives (1,0,0).
        /// </summary>
        public static PointerCaptureFrame Lerp(PointerCaptureFrame a, PointerCaptureFrame b, float t)
        {
            PointerCaptureFrame result = new PointerCaptureFrame();

            Vector3 aPosition = a.position.ToVector3();
            Vector3 bPosition = b.position.ToVector3();
            Quaternion aRotation = a.rotation.ToQuaternion();
            Quaternion bRotation = b.rotation.ToQuaternion();

            Vector3 lerpedPosition = Vector3.Lerp(aPosition, bPosition, t);
            Quaternion lerpedRotation = Quaternion.Lerp(aRotation, bRotation, t);

            result.position.FromVector3(lerpedPosition);
            result.rotation.FromQuaternion(lerpedRotation);

            return result;
        }
    }

    [Serializable]
    public struct SerializableVector3
    {
        public float x;
        public float y;
        public float z;

        public SerializableVector3(float _x, float _y, float _z)
        {
            this.x = _x;
            this.y = _y;
            this.z = _z;
        }

        public void FromVector3(Vector3 v)
        {
            this.x = v.x;
            this.y = v.y;
            this.z = v.z;
        }

        public Vector3 ToVector3()
        {
            return new Vector3(this.x, this.y, this.z);
        }
    }

    /// <summary>
    /// Component-wise copy of a Quaternion; ToQuaternion rebuilds it from the four stored floats
    /// without normalizing them.
    /// </summary>
    [Serializable]
    public struct SerializableQuaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public void FromQuaternion(Quaternion q)
        {
            this.x = q.x;
            this.y = q.y;
            this.z = q.z;
            this.w = q.w;
        }

        public Quaternion ToQuaternion()
        {
            return new Quaternion(this.x, this.y, this.z, this.w);
        }
    }

    /// <summary>
    /// One sample: time in seconds since recording began, whether gaze tracking reported eye
    /// contact, and the head and hand poses. A hand pose is null when the rig had no target for
    /// that hand.
    /// </summary>
    [Serializable]
    public class CaptureFrame
    {
        public float time;
        public bool eyeLock;
        public PointerCaptureFrame head;
        public PointerCaptureFrame leftHand;
        public PointerCaptureFrame rightHand;
    }

    [Serializable]
    public class CaptureSession
    {
        /// <summary>
        /// Dividing the int frameCount by the float fps gives float division. Example: 48 frames at
        /// 24 fps gives 2 seconds.
        /// </summary>
        public float Duration => frameCount / fps;
        /// <summary>
        /// Matches frames.Count; TrimEnd shortens both.
        /// </summary>
        public int frameCount;
        public float fps;
        /// <summary>
        /// Time.time when StartRecording ran; frame times count from 0 and do not include this
        /// value.
        /// </summary>
        public float startTime;
        public List<CaptureFrame> frames;
        /// <summary>
        /// Set from the VR feature flag at record time. Playback uses it to choose the arm weights
        /// and whether hands are interpolated.
        /// </summary>
        public bool hasArmData;
    }

    public class PlayerIKRecorder : MonoBehaviour, IPlayerRecorder
    {
        [SerializeField] bool debugLogging = false;

        [SerializeField] private string defaultSavePath = "";

        /// <summary>
        /// Recorded frames are at least 1 / captureFPS seconds apart; the rate is changed through
        /// SetCaptureFPS.
        /// </summary>
        private float captureFPS = 24;

        private CaptureSession recording;
        public CaptureSession Recording { get { return recording; } }
        private bool isRecording;
        private bool isPlaying;
        private bool isPaused;
        /// <summary>
        /// During playback, the index of the first recorded frame whose time is later than
        /// playbackTime. Init, StartPlayback and Rewind reset it.
        /// </summary>
        private int currentPlaybackFrame;

        /// <summary>
        /// Seconds into the recording. LateUpdate advances it by the frame delta, and GoToPlayback
        /// sets it directly.
        /// </summary>
        public float playbackTime;
        private float recordingTime;

        /// <summary>
        /// The solver's own targets, captured at StartRecording and put back by
        /// CleanUpAfterPlayback.
        /// </summary>
        private IKRigTargets recordingRig;
        /// <summary>
        /// Targets created by PrepareForPlayback; playback writes poses into these rather than into
        /// the recording targets.
        /// </summary>
        private IKRigTargets playbackRig;

        private VRIK ik;
        private EyesAndHead eyesAndHead;

        /// <summary>
        /// The player recorder will prioritise this value over the look-at value in a saved time keyframe
        /// </summary>
        private Transform forceLookAt;

        /// <summary>
        /// The head target and both hand targets of a VRIK solver, kept as one group.
        /// </summary>
        public class IKRigTargets
        {
            public Transform eyeTarget;
            public Transform leftHandTarget;
            public Transform rightHandTarget;
        }

        /// <summary>
        /// Fills ik and eyesAndHead from this GameObject only if they are not already set; the
        /// recording and playback code depends on ik being present.
        /// </summary>
        private void Awake()
        {
            if (!ik)
            {
                ik = GetComponent<VRIK>();
            }

            if (!eyesAndHead)
            {
                eyesAndHead = GetComponent<EyesAndHead>();
            }
        }

        void Start()
        {
            Init();
        }

        /// <summary>
        /// Replaces the session with an empty one whose frame list is pre-sized for 180 seconds at
        /// the capture rate, e.g. 24 fps gives room for 4320 frames. It also resets the playback
        /// frame and both clocks, so any loaded recording is discarded.
        /// </summary>
        private void Init()
        {
            if (recording != null)
            {
                recording = null;
            }

            recording = new CaptureSession
            {
                frames = new List<CaptureFrame>(Mathf.CeilToInt(captureFPS) * 180)
            };

            currentPlaybackFrame = 0;
            recordingTime = 0;
            playbackTime = 0;
        }

        public void LoadRecording(string path)
        {
            // An empty path falls back to defaultSavePath, and the path is always resolved under
            // Application.streamingAssetsPath.
            if (path == "")
            {
                path = defaultSavePath;
            }
            if (File.Exists(Application.streamingAssetsPath + "/" + path))
            {
                using (FileStream fs = new FileStream(Application.streamingAssetsPath + "/" + path, FileMode.Open))
                {
                    using (StreamReader file = new StreamReader(fs))
                    {
                        // JsonUtility replaces the whole session, including frameCount, so the
                        // stored count has to match the stored frames list.
                        recording = JsonUtility.FromJson<CaptureSession>(file.ReadToEnd());
                    }
                }

                if(debugLogging)
                    Debug.Log("Loaded session : frame rate = " + recording.fps + "fps count = " + recording.frameCount);
            }
            else
            {
                // A missing file only logs an error; the previous recording is kept.
                Debug.LogError("Cannot load " + path);
            }
        }

        public void SaveRecording(string path = "")
        {
            if (path == "")
            {
                path = defaultSavePath;
            }
            // FileMode.Create overwrites any existing file of the same name.
            using (FileStream fs = new FileStream(Application.streamingAssetsPath + "/" + path, FileMode.Create))
            {
                using (StreamWriter file = new StreamWriter(fs))
                {
                    file.WriteLine(JsonUtility.ToJson(recording));
                }
            }
        }

        public void LoadRecordingFromByteArray(byte[] bytes)
        {
            recording = (CaptureSession)Serialization.Deserialize(bytes);
        }

        public void LoadRecordingFromJSON(string jsonString)
        {
            recording = JsonUtility.FromJson<CaptureSession>(jsonString);
        }

        /// <summary>
        /// Keeps a reference to the given session rather than copying it, so later recording or
        /// TrimEnd on this recorder changes the caller's object.
        /// </summary>
        public void LoadRecording(CaptureSession captureSession)
        {
            recording = captureSession;
        }

        /// <summary>
        /// The error is logged only when recording and playing are both active. In every case the
        /// new rate is applied, and Init clears the current session.
        /// </summary>
        public void SetCaptureFPS(float fps)
        {
            if (isRecording && isPlaying)
            {
                Debug.LogError("Cannot change recorder fps during playback/recording");
            }

            captureFPS = fps;
            Init();
        }

        /// <summary>
        /// Clears the session and snapshots the solver's current head and arm targets as the
        /// recording rig. It then stamps the fps and arm-data flag and only then turns sampling on.
        /// Any exception, such as a missing VRIK, leaves recording off.
        /// </summary>
        public void StartRecording()
        {
            try
            {
                Init();
                if (recordingRig == null)
                {
                    recordingRig = new IKRigTargets();
                }

                recordingRig.eyeTarget = ik.solver.spine.headTarget;
                recordingRig.leftHandTarget = ik.solver.leftArm.target;
                recordingRig.rightHandTarget = ik.solver.rightArm.target;

                // Replaces the pre-sized list from Init with a fresh empty one.
                recording.frames = new List<CaptureFrame>();
                recording.startTime = Time.time;
                recording.frameCount = 0;
                recording.fps = captureFPS;
                recordingTime = 0;
                // Hands are marked as recorded only when VR is on; without VR, PrepareForPlayback
                // later sets both arm weights to 0.
                recording.hasArmData = AppSettings.Features.VR;
                isRecording = true;

            }
            catch (Exception e)
            {
                isRecording = false;
                Debug.LogError(e.Message + " Failed to start avatar recording.");
            }
        }

        /// <summary>
        /// The session and its frames are kept for saving or playback. A failure here is logged and
        /// then rethrown.
        /// </summary>
        public void StopRecording()
        {
            try
            {
                isRecording = false;
                BSLogger.Log(string.Format("Stopped avatar recording at time {0} secs at {1} fps", recordingTime, recording.fps), BSLogger.LogClassification.Info);
            }
            catch (Exception e)
            {
                isRecording = false;
                Debug.LogError(e.Message + " Failed to stop avatar recording.");
                throw;
            }
        }

        /// <summary>
        /// PrepareForPlayback runs only when no playback rig exists yet. Later calls reuse the
        /// existing rig and arm weights and simply restart from time 0.
        /// </summary>
        public void StartPlayback()
        {
            if (playbackRig == null)
            {
                PrepareForPlayback();
            }

            playbackTime = 0;
            currentPlaybackFrame = 0;
            isPlaying = true;
        }

        public bool IsPlaying()
        {
            return isPlaying;
        }

        public bool IsRecording()
        {
            return isRecording;
        }

        public void StopPlayback()
        {
            isPlaying = false;
        }

        /// <summary>
        /// Pausing only stops LateUpdate from applying and advancing playback; isPlaying stays
        /// true.
        /// </summary>
        public void PausePlayback()
        {
            isPaused = true;
        }

        public bool IsPaused()
        {
            return isPaused;
        }

        public void ResumePlayback()
        {
            isPaused = false;
        }

        /// <summary>
        /// Resetting the frame index lets PlayAtTime scan forward from frame 0 to the new time, so
        /// seeking backwards also works.
        /// </summary>
        public void GoToPlayback(float time)
        {
            Rewind();
            playbackTime = time;
        }

        /// <summary>
        /// This was originally going to be used to reset IK stuff
        /// This isn't the most ideal way to be doing this, but no time atm
        /// </summary>
        public void CleanUpAfterPlayback()
        {
            // Only acts after StartRecording has run, because recordingRig is created there. It
            // restores the solver's original targets and turns arm stretching back on.
            if (recordingRig != null)
            {
                ik.solver.spine.headTarget = recordingRig.eyeTarget;
                ik.solver.leftArm.target = recordingRig.leftHandTarget;
                ik.solver.rightArm.target = recordingRig.rightHandTarget;
                ToggleArmStretching(true);
            }
        }

        public void Rewind()
        {
            currentPlaybackFrame = 0;
        }

        /// <summary>
        /// No bounds check is made: an index outside 0..frames.Count-1 throws from the list
        /// indexer.
        /// </summary>
        public CaptureFrame GetFrame(int frameIndex)
        {
            return recording.frames[frameIndex];
        }

        /// <summary>
        /// In each frame, playback is applied before recording is sampled. Both are skipped while
        /// AppSettings.SoftPaused is set, so neither clock advances during a soft pause.
        /// </summary>
        public void LateUpdate()
        {
            //Pausing probably should be checked else where for most things, but adding it here is higher priority due to how long it has taken to get this far.
            if (AppSettings.SoftPaused == false)
            {
                if (isPlaying && !isPaused)
                {
                    PlayAtTime(playbackTime);
                    playbackTime += Time.deltaTime;
                }

                if (isRecording)
                {
                    // The time is sampled before the delta is added, so the first frame is stored
                    // at time 0.
                    RecordAtTime(recordingTime);
                    recordingTime += Time.deltaTime;
                }
            }
        }

        /// <summary>
        /// Pass null to return to following the recorded eye-contact flag.
        /// </summary>
        public void ForceLookAt(Transform target)
        {
            forceLookAt = target;
        }
        /// <summary>
        /// Turns off arm stretching and creates three target GameObjects the first time it runs. It
        /// points the solver's head and arm targets at them and sets both arm position weights to 1
        /// or 0 according to hasArmData. Posing the rig from frame 0 makes it hold the first
        /// recorded pose before playback advances.
        /// </summary>
        public void PrepareForPlayback()
        {
            ToggleArmStretching(false);
            if (playbackRig == null)
            {
                playbackRig = new IKRigTargets();
            }

            if (playbackRig.eyeTarget == null) /* Check if we've not got the rig loaded as a dummy */
            {
                GameObject newTarget = new GameObject("headTargetPlayback");
                playbackRig.eyeTarget = newTarget.transform;
                newTarget = new GameObject("leftHandTargetPlayback");
                playbackRig.leftHandTarget = newTarget.transform;
                newTarget = new GameObject("rightHandTargetPlayback");
                playbackRig.rightHandTarget = newTarget.transform;
            }

            float armWeights = 0;

            if (recording.hasArmData)
            {
                armWeights = 1;
            }

            ik.solver.leftArm.positionWeight = armWeights;
            ik.solver.rightArm.positionWeight = armWeights;
            ik.solver.spine.headTarget = playbackRig.eyeTarget;
            ik.solver.leftArm.target = playbackRig.leftHandTarget;
            ik.solver.rightArm.target = playbackRig.rightHandTarget;

            ik.enabled = true;

            currentPlaybackFrame = 0;

            if (recording.frameCount > 0)
            {
                SetRigFromCaptureFrame(recording.frames[0]);
            }
        }

        /// <summary>
        /// Record at the specified time value
        /// </summary>
        /// <param name="time"></param>
        private void RecordAtTime(float time)
        {
            // A new frame is stored only once at least 1 / captureFPS seconds have passed since
            // the last stored frame. Example at 24 fps: with the last frame at 0.5 s, the next one
            // is taken at the first LateUpdate where time is 0.5417 s or later. Frames therefore
            // land on update boundaries and can be spaced further apart than the interval.
            float lastFrameTime = recording.frameCount == 0 ? 0 : recording.frames[recording.frameCount - 1].time;
            if (time < lastFrameTime + (1f / captureFPS))
            {
                return;
            }

            CaptureFrame frame = new CaptureFrame
            {
                time = time,
                head = new PointerCaptureFrame(recordingRig.eyeTarget.transform)
            };

            // A hand pose stays null when the solver has no target for that hand; during playback,
            // that hand's target is then left where it is.
            if (recordingRig.rightHandTarget)
            {
                frame.rightHand = new PointerCaptureFrame(recordingRig.rightHandTarget.transform);
            }

            if (recordingRig.leftHandTarget)
            {
                frame.leftHand = new PointerCaptureFrame(recordingRig.leftHandTarget.transform);
            }

            // Eye contact is recorded only when a GazeTracking instance exists; otherwise it stays
            // false.
            if (GazeTracking.Instance)
            {
                frame.eyeLock = GazeTracking.Instance.HasEyeContact();
            }

            recording.frames.Add(frame);
            // frameCount is incremented together with Add so it matches frames.Count.
            recording.frameCount++;
        }

        /// <summary>
        /// Returns the index of the first frame whose time is strictly after desiredTime. The scan
        /// starts at currentFrame when that frame is earlier than desiredTime and at 0 otherwise.
        /// If no frame is later, the result is frames.Count. Example: with times 0, 0.5 and 1.0 and
        /// a desiredTime of 0.7, the result is 2.
        /// </summary>
        private int GetFrameIndexAtTime(float desiredTime, int currentFrame)
        {
            int nextFrameIndex = 0;
            if (recording.frames[currentFrame].time < desiredTime)
            {
                nextFrameIndex = currentFrame;
            }

            for (int i = recording.frames.Count; nextFrameIndex < i; nextFrameIndex++)
            {
                if (desiredTime < recording.frames[nextFrameIndex].time)
                {
                    break;
                }
            }
            return nextFrameIndex;
        }

        /// <summary>
        /// Blends between the frames on either side of time. Example: frames at 0.5 and 1.0 with
        /// time 0.7 give an InverseLerp of 0.4. The next index is stored back into
        /// currentPlaybackFrame so the following search starts there. Hands are blended only when
        /// arm data was recorded and both frames have them, and eyeLock takes the later frame's
        /// value.
        /// </summary>
        private CaptureFrame CreateInterpolatedFrameAtTime(float time)
        {
            int nextFrameIndex = GetFrameIndexAtTime(time, currentPlaybackFrame);
            int currentFrameIndex = nextFrameIndex - 1;
            // If time is earlier than every frame, both indices are 0. InverseLerp with equal
            // bounds then yields 0, giving frame 0's pose.
            if (currentFrameIndex < 0)
            {
                currentFrameIndex = 0;
            }

            var nextFrame = recording.frames[nextFrameIndex];
            var currentFrame = recording.frames[currentFrameIndex];
            currentPlaybackFrame = nextFrameIndex;

            float lerpDeltaAmount = Mathf.InverseLerp(currentFrame.time, nextFrame.time, time);

            return new CaptureFrame
            {
                head = PointerCaptureFrame.Lerp(currentFrame.head, nextFrame.head, lerpDeltaAmount),
                leftHand = recording.hasArmData && currentFrame.leftHand != null && nextFrame.leftHand != null ? PointerCaptureFrame.Lerp(currentFrame.leftHand, nextFrame.leftHand, lerpDeltaAmount) : null,
                rightHand = recording.hasArmData && currentFrame.rightHand != null && nextFrame.rightHand != null ? PointerCaptureFrame.Lerp(currentFrame.rightHand, nextFrame.rightHand, lerpDeltaAmount) : null,
                time = time,
                eyeLock = nextFrame.eyeLock
            };
        }

        /// <summary>
        /// Advances currentPlaybackFrame past every frame at or before time. Once the last frame is
        /// passed, playback stops; otherwise the blended frame is built and applied to the playback
        /// rig. Playback therefore ends as soon as time reaches the last frame's time.
        /// </summary>
        void PlayAtTime(float time)
        {
            var frameCount = recording.frames.Count;
            while (currentPlaybackFrame < frameCount && time >= recording.frames[currentPlaybackFrame].time)
                currentPlaybackFrame++;

            if (currentPlaybackFrame >= frameCount)
            {
                StopPlayback();
                return;
            }

            CaptureFrame frame = CreateInterpolatedFrameAtTime(time);
            SetRigFromCaptureFrame(frame);
        }

        /// <summary>
        /// Walks back from the last frame to the first frame at or before (last time −
        /// secondsToRemove), with that cutoff floored at 0. It then removes that frame and
        /// everything after it, so the remaining count equals that frame's index. Example: with
        /// frames every 0.5 s up to 2.0 s, trimming 0.6 s gives a cutoff of 1.4 and stops at index
        /// 2 (1.0 s), keeping frames 0 and 1. An empty recording throws at the first index.
        /// </summary>
        public void TrimEnd(float secondsToRemove)
        {
            int index = recording.frameCount - 1;
            float time = recording.frames[index].time;

            time -= secondsToRemove;
            time = Mathf.Max(time, 0);

            for (; recording.frames[index].time > time && index > 0; index--)
            {
            }

            recording.frameCount = index;
            recording.frames.RemoveRange(index, recording.frames.Count - index);
        }

        /// <summary>
        /// Writes poses into the playback targets, so PrepareForPlayback must have created
        /// playbackRig first. A hand without data keeps its last pose. forceLookAt overrides the
        /// look target; otherwise eye contact in the frame aims EyesAndHead at the active player
        /// rig's eye target, and no eye contact clears the target.
        /// </summary>
        protected void SetRigFromCaptureFrame(CaptureFrame frame)
        {
            if (playbackRig.leftHandTarget && frame.leftHand != null)
            {
                playbackRig.leftHandTarget.transform.position = frame.leftHand.position.ToVector3();
                playbackRig.leftHandTarget.transform.rotation = frame.leftHand.rotation.ToQuaternion();
            }

            if (playbackRig.rightHandTarget && frame.rightHand != null)
            {
                playbackRig.rightHandTarget.transform.position = frame.rightHand.position.ToVector3();
                playbackRig.rightHandTarget.transform.rotation = frame.rightHand.rotation.ToQuaternion();
            }

            playbackRig.eyeTarget.transform.position = frame.head.position.ToVector3();
            playbackRig.eyeTarget.transform.rotation = frame.head.rotation.ToQuaternion();

            if (eyesAndHead)
            {
                if (forceLookAt)
                {
                    eyesAndHead.lookAtTarget = forceLookAt;
                }
                else
                {
                  eyesAndHead.lookAtTarget = frame.eyeLock ? PlayerRigManager.Instance.ActiveRig.eyeTarget : null;
                }
            }
        }

        /// <summary>
        /// Has an effect only in VR, where it enables or disables every VRArmStretch under this
        /// object.
        /// </summary>
        void ToggleArmStretching(bool state)
        {
            if (!AppSettings.Features.VR)
            {
                return;
            }

            VRArmStretch[] armStretches = GetComponentsInChildren<VRArmStretch>();

            for (int i = 0; i < armStretches.Length; i++)
            {
                armStretches[i].enabled = state;
            }
        }
    }
}
