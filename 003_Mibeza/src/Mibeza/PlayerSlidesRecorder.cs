/*
 * Records and replays which slide page was shown when. Recording starts a fresh session holding
 * page 0 at time 0, then appends a timing whenever SlidesManager raises SlidePageChanged, stamped
 * with a clock that Update advances by frame time; stopping unsubscribes. Playback expects
 * LoadRecording with a session and id, then PrepareForPlayback, then StartPlayback; each unpaused
 * frame, Update looks up the timing for the playback clock and tells SlidesManager to go to that
 * page when it differs from the last one shown.
 */
using System.Collections.Generic;
using Mibeza.Utility;
using UnityEngine;

namespace Mibeza
{
    [System.Serializable]
    public class SlideTimingsSession
    {
        public List<PlayerSlidesRecorder.SlideTiming> slideTimings;
        public SlideTimingsSession()
        {
            slideTimings = new List<PlayerSlidesRecorder.SlideTiming>();
        }
    }
    public class PlayerSlidesRecorder : MonoBehaviour, IPlayerRecorder

    {
        public void CleanUpAfterPlayback()
        {
            Singleton<SlidesManager>.Instance.CleanUpScreens();
        }

        public bool IsPlaying()
        {
            return isPlaying;
        }

        public void LoadRecording(string path)
        {
            
        }

        public void LoadRecordingFromJSON(string motionData)
        {
            
        }

        public void PrepareForPlayback()
        {
            Singleton<SlidesManager>.Instance.PrepareSlidesForScreens(Singleton<SlidesManager>.Instance.GetUserSelectedDocument(), null, true, false, id);
        }

        public void SaveRecording(string path)
        {
            
        }

        public void StartPlayback()
        {
            // -1 matches no page, so the first frame always calls GoToPage, even for page 0.
            currentSlidePageIndex = -1;
            playbackTime = 0;
            // Needs at least one timing; a session from StartRecording always has its initial
            // page-0 entry.
            currentPlaybackTiming = slideTimingsSession.slideTimings[0];
            isPlaying = true;
        }

        public void StartRecording()
        {
            Init();
            isRecording = true;
        }

        public void StopPlayback()
        {
            isPlaying = false;
            CleanUpAfterPlayback();
        }

        public void StopRecording()
        {
            isRecording = false;
            Singleton<SlidesManager>.Instance.SlidePageChanged -= AddTiming;
        }

        public void TrimEnd(float secondsToTrim)
        {
            
        }

        int currentSlidePageIndex = -1;

        bool isPlaying;
        bool isRecording;

        float recordingTime;

        // playback
        private float playbackTime;

        private string id;

        #region Recording
        [System.NonSerialized]
        public SlideTimingsSession slideTimingsSession;
        private SlideTiming currentPlaybackTiming;
        private int currentTimingIndex; 

        public void RestartPlayback()
        {
            // Leaves the last shown page as is, so GoToPage fires only when the restarted position
            // lands on another page.
            playbackTime = 0;
            currentPlaybackTiming = slideTimingsSession.slideTimings[0];
        }

        public void LoadRecording(SlideTimingsSession timingsSession, string id)
        {
            slideTimingsSession = timingsSession;
            this.id = id;
        }

        private void Update()
        {
            // SoftPaused halts the playback clock but not the recording clock; the page for the
            // current time is applied before the clock advances, so the first frame plays at time
            // 0.
            if (!AppSettings.SoftPaused && isPlaying)
            {
                PlayAtTime(playbackTime);
                playbackTime+=Time.deltaTime;
            }
            if (isRecording)
            {
                recordingTime +=Time.deltaTime;
            }
        }

        void PlayAtTime(float playbackTime)
        {
            currentPlaybackTiming = GetSlideTimingIndexAtTime(playbackTime);
            if (currentPlaybackTiming.slidePageIndex != currentSlidePageIndex)
            {
                currentSlidePageIndex = currentPlaybackTiming.slidePageIndex;
                Singleton<SlidesManager>.Instance.GoToPage(currentSlidePageIndex);
            }
        }

        /// <summary>
        /// Returns the last timing strictly earlier than desiredTime, or the first timing when none
        /// is. Example with timings (0s, page 0), (5s, page 1), (12s, page 2): at 7s the scan keeps
        /// index 1 and stops at 12, giving page 1; at exactly 5s it still gives page 0.
        /// </summary>
        SlideTiming GetSlideTimingIndexAtTime(float desiredTime)
        {
            int timingIndex = 0;
            // When the entry at currentTimingIndex is already earlier than desiredTime, the scan
            // starts there instead of at 0.
            if (slideTimingsSession.slideTimings[currentTimingIndex].time < desiredTime)
            {
                timingIndex = currentTimingIndex;
            }
            for (int i = timingIndex; i < slideTimingsSession.slideTimings.Count; i++)
            {
                if (slideTimingsSession.slideTimings[i].time >= desiredTime)
                {
                    break;
                }
                timingIndex = i;
            }
            return slideTimingsSession.slideTimings[timingIndex];
        }

        void AddTiming(int pageIndex)
        {
            slideTimingsSession.slideTimings.Add(new SlideTiming(recordingTime, pageIndex));
        }

        private void Init()
        {
            slideTimingsSession = new SlideTimingsSession();
            recordingTime = 0f;
            AddTiming(0);
            id = "";
            Singleton<SlidesManager>.Instance.SlidePageChanged += AddTiming;

        }


        [System.Serializable]
        public class SlideTiming
        {
            public float time;
            public int slidePageIndex;
            public SlideTiming(float time, int slidePageIndex)
            {
                this.time = time;
                this.slidePageIndex = slidePageIndex;
            }
        }
        #endregion
    }
}
