/*
 * Fades all child AudioSources in and out together, using each source's volume from Awake as its
 * fade-in target.
 */
using System.Collections.Generic;
using UnityEngine;

public class GroupAudioFader : MonoBehaviour
{
    public float             fadeTime = 0.5f;

    List<KeyValuePair<AudioSource, float>> initialVolumes = new List<KeyValuePair<AudioSource, float>>();

    void Awake()
    {
        // If the component starts disabled nothing is recorded, so later FadeIn and FadeOut calls
        // do nothing.
        if (!enabled) { return; }
        
        var faders = GetComponentsInChildren<AudioSource>();

        foreach (var fader in faders) 
        {
            initialVolumes.Add(new KeyValuePair<AudioSource, float>(fader, fader.volume));
            // Sources are silenced until FadeIn brings them back to their recorded volume.
            fader.volume = 0;
        }
    }

    public void FadeIn()
    {
        foreach (var item in initialVolumes)
        {
            item.Key.PlayWithFade(fadeTime, item.Value);
        }
    }

    public void FadeOut()
    {
        foreach (var item in initialVolumes)
        {
            item.Key.StopWithFade(fadeTime, true);
        }
    }
}
