/*
 * Estimates speaking rate in words per minute from interim speech recognition results. Each
 * interim result becomes a count of newly added words stamped with Time.time. Every 1.1 s, Update
 * sums the words stamped within the moving-average window to set CurrentSpeechRate, or sets it to
 * 0 while the microphone reports long silence. Start and resume subscribe to the recognition
 * manager's interim event and pause and stop unsubscribe, so these calls must stay paired or a
 * result would be counted more than once.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.CognitiveServices.Speech;

using UnityEngine;

using Mibeza.Utility;

namespace Mibeza
{
    public class SpeechRateDetection : MonoBehaviour, ITracker
    {
        [SerializeField] private float movingAverageDurationInSeconds = default;
        private float speechRateCalculationInterval = 1.1f; // Update interval in seconds
        private float silenceThreshold = 2; // if silence last longer than 2 seconds, set speech rate to 0
        private float startTime;
        private int currentSpeechRate;
        private int currentSegmentWordCount;
        private int previousSegmentWordCount;
        private long currentSegmentResultOffset;
        private long previousSegmentResultOffset;
        private bool calculationRunning;

        private List<WordsTimestamps> wordsTimestamps;

        private float timer;

        public int CurrentSpeechRate { get => currentSpeechRate; }

        public void ReceiveInterimRecognitionResult(SpeechRecognitionResult result)
        {
            currentSegmentResultOffset = result.OffsetInTicks;
            // Interim results for one segment share an offset and carry the whole text so far, so
            // only the growth since the last result is recorded. "hello" followed by "hello there
            // friend" adds 1 word, then 2.
            currentSegmentWordCount = result.Text.Split().Length;
            if (previousSegmentResultOffset != currentSegmentResultOffset)
            {
                // A new offset means a new segment, and all of its words count.
                previousSegmentWordCount = 0;
            }
            wordsTimestamps.Add(new WordsTimestamps(currentSegmentWordCount - previousSegmentWordCount, Time.time));
            previousSegmentWordCount = currentSegmentWordCount;
            previousSegmentResultOffset = currentSegmentResultOffset;
        }

        private int GetWordsCount(float since)
        {
            return wordsTimestamps.Where(x => x.timestamp >= since)
                .Sum(y => y.wordCount);
        }

        private void Update()
        {
            if (calculationRunning)
            {
                timer += Time.deltaTime;

                // A loop rather than an if, so one long frame still runs every missed interval.
                while (timer >= speechRateCalculationInterval)
                {
                    if (Singleton<BSMicrophone>.Instance.SilenceCounter > silenceThreshold)
                    {
                        currentSpeechRate = 0;
                    }
                    else
                    {
                        float now = Time.time;
                        // The window covers the last movingAverageDurationInSeconds but never
                        // starts before tracking began, and periodLength matches it. With a 10 s
                        // window, 6 words when 4 s have passed give 6 / (4/60) = 90, and 20 words
                        // in a full 10 s window give 120.
                        float timeSince = now - movingAverageDurationInSeconds < startTime ? startTime : now - movingAverageDurationInSeconds;
                        int wordsCount = GetWordsCount(timeSince);
                        float periodLength = timeSince == startTime ? now - startTime : movingAverageDurationInSeconds;
                        currentSpeechRate = (int)(wordsCount / (periodLength / 60.0f));
                    }
                    timer -= speechRateCalculationInterval;
                }
            }
        }

        public void StartTracking()
        {
            Singleton<AzureSpeechRecognitionManager>.Instance.onInterimResultReceived += ReceiveInterimRecognitionResult;
            currentSegmentWordCount = 0;
            previousSegmentWordCount = 0;
            currentSegmentResultOffset = 0;
            previousSegmentResultOffset = 0;
            calculationRunning = true;
            // startTime is set only here, so after a pause the window can include the paused time.
            startTime = Time.time;
            wordsTimestamps = new List<WordsTimestamps>();
        }

        [Serializable]
        private class WordsTimestamps
        {
            public int wordCount;
            public float timestamp;

            public WordsTimestamps(int wordCount, float timestamp)
            {
                this.wordCount = wordCount;
                this.timestamp = timestamp;
            }
        }

        public void PauseTracking()
        {
            calculationRunning = false;
            Singleton<AzureSpeechRecognitionManager>.Instance.onInterimResultReceived -= ReceiveInterimRecognitionResult;
        }

        public void ResumeTracking()
        {
            Singleton<AzureSpeechRecognitionManager>.Instance.onInterimResultReceived += ReceiveInterimRecognitionResult;
            calculationRunning = true;
        }

        public void StopTracking()
        {
            calculationRunning = false;
            Singleton<AzureSpeechRecognitionManager>.Instance.onInterimResultReceived -= ReceiveInterimRecognitionResult;
        }
    }
}
