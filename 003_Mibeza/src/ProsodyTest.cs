/*
 * Runs a prosody check on Start: AudioPitchAnalysis analyses its clip, the overlay gets 23
 * placeholder words of about one second each, and each word's average pitch is shown on it.
 * ProcessAudioClip has to run before ChangeOverlays, since the averages read the pitch and decibel
 * lists it builds; clicking a word plays its span of the clip.
 */
using System.Collections.Generic;
using UnityEngine;
using static Mibeza.VoiceMetadata;
using Mibeza;

/// <summary>
/// Auto run prosody test
/// </summary>
public class ProsodyTest : MonoBehaviour
{
    [SerializeField]
    AudioPitchAnalysis audioPitchAnalysis;

    [SerializeField]
    string filePath;
    [SerializeField]
    AudioClip clip;

    [SerializeField]
    WordTimingsGraphOverlay wordTimingsGraphOverlay;

    [SerializeField]
    AudioSource playbackAudioSource;

    List<WordTiming> wordTimings;

    public enum OverlayType { VolumeAverage, PitchAverage };


    void Start()
    {
        ProcessAudioAsync();
    }

    async void ProcessAudioAsync()
    {
        audioPitchAnalysis.ProcessAudioClip();

        wordTimings = new List<WordTiming>();

        for (var i = 0; i < 23; i++)
        {
            // Word i spans i to i+0.99 s; averages include startTime but exclude endTime, so
            // samples from i+0.99 to i+1 belong to no word.
            wordTimings.Add(new WordTiming { text = "test" + i, startTime = i, endTime = i + 0.99f });
        }
        wordTimingsGraphOverlay.Populate(wordTimings);
        wordTimingsGraphOverlay.onClick += PlayClip;

        // Show pitches
        ChangeOverlays(OverlayType.PitchAverage);
    }

    /// <summary>
    /// Change the overlay based on the game state
    /// and options selected
    /// For example, metadata = volume, speech = pitch
    /// </summary>
    /// <param name="overlayType"></param>
    private void ChangeOverlays(OverlayType overlayType)
    {
        var overlayValues = new List<float>();
        foreach (var word in wordTimings)
        {
            var result = -1.0f;

            switch (overlayType)
            {
                case OverlayType.VolumeAverage:
                    // Mapped from -80..0 dB onto 0..1, so a -40 dB average gives 0.5.
                    result = audioPitchAnalysis.GetAverageDecibelsFor(word.startTime, word.endTime);
                    break;

                case OverlayType.PitchAverage:
                    // Averages only pitches above 80 Hz and divides by 800, so 200 Hz gives 0.25;
                    // the result is 0 if there are none.
                    result = audioPitchAnalysis.GetAveragePitchFor(word.startTime, word.endTime);
                    break;

                default:
                    break;
            }

            overlayValues.Add(result);
        }

        wordTimingsGraphOverlay.SetOverlayValues(overlayValues);
    }

    private void PlayClip(string word, float start, float duration)
    {
        playbackAudioSource.clip = clip;
        playbackAudioSource.time = start;
        playbackAudioSource.Play();
        playbackAudioSource.SetScheduledEndTime(AudioSettings.dspTime + duration);
    }

    // Update is called once per frame
    void Update()
    {

    }
}
