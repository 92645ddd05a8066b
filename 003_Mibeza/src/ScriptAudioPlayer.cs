using System.Collections.Generic;
using UnityEngine;
using Mibeza;
using Mibeza.Animation;
using Mibeza.Utility;

[System.Serializable]
public class ScriptAudioTiming
{
    public string partID;
    public float audioOffsetTime;
}

/// <summary>
/// Plays one audio track whose start point follows the current speech part, using the offsets
/// listed per part.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class ScriptSyncedAudioPlayerComponent : ScriptTarget
{
    [SerializeField]
    private List<ScriptAudioTiming>         scriptAudioTimings;
    AudioSource     audioSource;

    public void Start()
    {
        audioSource = GetComponent<AudioSource>();
    }

    public override void OnEnable()
    {
        AnimationManager.Instance.OnSpeechPartChange += OnSpeechPartChange;
    }

    public void OnDisable()
    {
        AnimationManager.Instance.OnSpeechPartChange -= OnSpeechPartChange;
    }

    private void OnSpeechPartChange(string partID)
    {
        // With duplicate partIDs, the first entry wins. Matching is exact.
        int index = scriptAudioTimings.FindIndex(x => x.partID == partID);

        // Found partID in the scripts json
        if (index >= 0)
        {
            // Apply audio settings from script
            audioSource.time = scriptAudioTimings[index].audioOffsetTime;

            // If we were already playing and got an another part of the same speech; do not change the audio
            if (!audioSource.isPlaying)
            {
                audioSource.Play();
            }
        }
        // Did not find partID (i.e. the speech part is not in the scripts json), stop audio
        else
        {
            // Parts that have no timing entry silence this source.
            audioSource.Stop();
        }
    }

    public string GetName()
    {
        return name;
    }

    public void SetCommand(string command)
    {
        // Only the exact lowercase strings "play" and "stop" do anything. Other commands are
        // ignored.
        if (command == "play") 
        {
            audioSource.Play(); 
        }

        if (command == "stop")
        {
            audioSource.Stop();
        }
    }
}
