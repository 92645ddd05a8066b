/*
 * Loads a WAV file from disk into an AudioClip through a coroutine, and makes an in-memory copy of
 * a clip.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

public class MediaUtils : MonoBehaviour
{
    /// <summary>
    /// Must be run with StartCoroutine. The path is turned into a file URL and decoded as WAV. The
    /// callback gets the clip on success, or null after a warning on error.
    /// </summary>
    public static IEnumerator LoadAudioClip(string filepath, System.Action<AudioClip> finished)
    {
        string url = "file://" + filepath;

        UnityWebRequest request = UnityWebRequestMultimedia.GetAudioClip(url, AudioType.WAV);

        yield return request.SendWebRequest();

        if (string.IsNullOrEmpty(request.error))
        {
            var audio = DownloadHandlerAudioClip.GetContent(request);
            finished(audio);
        }
        else
        {
            Debug.LogWarning("Failed to load audio file " + filepath + ", " + request.error);
            finished(null);
        }
    }

    /// <summary>
    /// Copies the sample data into a new clip that does not stream. GetData fills an interleaved
    /// buffer, so it needs samples × channels floats; for example a stereo clip of 44100 samples
    /// needs 88200.
    /// </summary>
    public static AudioClip CopyAudioClip(AudioClip clip)
    {
        if (clip == null)
        {
            Debug.LogError("Source AudioClip is null!");
            return null;
        }
        
        // Create a new instance of AudioClip with the same properties (length, channels, frequency)
        AudioClip copiedClip = AudioClip.Create(clip.name + "_copy", clip.samples, clip.channels, clip.frequency, false);

        // Copy the audio data from the source clip to the new clip
        float[] samples = new float[clip.samples * clip.channels];
        clip.GetData(samples, 0);
        copiedClip.SetData(samples, 0);

        return copiedClip;
    }
}
