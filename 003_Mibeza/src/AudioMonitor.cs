/*
 * A debug aid that rescans the scene for AudioSources every frame and logs, as an error, each one
 * currently playing, with its clip, GameObject and mixer group. Sources routed to the
 * Environmental, Voices or UI mixer groups are skipped unless the matching inspector flag is set.
 */
using System.Collections.Generic;
using UnityEngine;
using Mibeza.Audio;

public class AudioMonitor : MonoBehaviour
{
    
    [SerializeField]
    private bool    logUI;

    [SerializeField]
    private bool    logVoices;

    [SerializeField]
    private bool    logEnvironment;
    
    
    private List<AudioSource>  audioSources = new List<AudioSource>();

    void Start()
    {
        audioSources.AddRange(GameObject.FindObjectsOfType<AudioSource>());
    }

    void Update()
    {
        // The list is rebuilt every frame so that sources created or destroyed since the last
        // frame are included.
        audioSources.Clear();
        audioSources.AddRange(GameObject.FindObjectsOfType<AudioSource>());
        foreach (var source in audioSources)
        {
            if (source.isPlaying) 
            {
                if (!logEnvironment &&
                    (source.outputAudioMixerGroup == AudioController.Instance.mixer.GetAudioMixerGroup(Mixer.Group.Environmental)))
                {
                    continue;
                }
                
                if (!logVoices &&
                    (source.outputAudioMixerGroup == AudioController.Instance.mixer.GetAudioMixerGroup(Mixer.Group.Voices)))
                {
                    continue;
                }

                if (!logUI &&
                    (source.outputAudioMixerGroup == AudioController.Instance.mixer.GetAudioMixerGroup(Mixer.Group.UI)))
                {
                    continue;
                }
                
                // This produces one entry per playing source per frame, so the console fills
                // quickly while audio plays.
                Debug.LogError($"===> Currently playing: {source.clip.name} on GameObject: {source.gameObject.name}" + $" from group: {source.outputAudioMixerGroup}");
            }
        }
    }

}
