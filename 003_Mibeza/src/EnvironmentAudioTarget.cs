using System.Collections.Generic;
using UnityEngine;
using Mibeza;
using Mibeza.Audio;

/// <summary>
/// This script takes in a target script that would cause any assigned audiosources to fade in or out depending on the string command that it receives.
/// This is to be used for environmental noises that can be toggled at any time, i.e. background loops or city noises, waterfalls, etc.
/// </summary>
public class EnvironmentAudioTarget : ScriptTarget
{
    public const string NAME = "EnvironmentAudio";
    public const string FADE_OUT = "fadeOut";
    public const string FADE_IN = "fadeIn";
    public const float FADE_TIME = 0.5f;

    //We store all our initial volumes when the script is enabled so that we can properly fade in to our desired volumes
    private class AudioSourceSettings
    {
        public AudioSource source;
        public float desiredVolume;
    }
    private List<AudioSourceSettings> sources = new List<AudioSourceSettings>();

    private void Awake()
    {
        // A component disabled in the scene caches nothing. Fades then do nothing, even if it is
        // enabled later.
        if (!enabled)
            return;

        //Cache all audio sources
        AudioSource[] audioSources = GetComponentsInChildren<AudioSource>();
        foreach (var source in audioSources)
        {
            sources.Add(new AudioSourceSettings() { source = source, desiredVolume = source.volume });
            source.volume = 0; //Reset to 0
        }
    }

    void FadeIn()
    {
        foreach (var source in sources)
        {
            source.source.PlayWithFade(FADE_TIME, source.desiredVolume);
        }
    }
    void FadeOut()
    {
        foreach (var source in sources)
        {
            // StopWithFade leaves volume at 0. FadeIn restores it from the cached desiredVolume.
            source.source.StopWithFade(FADE_TIME);
        }
    }

    public override void SetCommand(string command)
    {
        switch (command)
        {
            case FADE_IN:
                FadeIn();
                break;
            case FADE_OUT:
                FadeOut();
                break;
            // Unknown commands are ignored.
            default:
                break;
        }
    }
}
