/*
 * Scene target that fades an AudioSource in on a "play" command, and fades it out and then stops
 * it on "stop", matched case-insensitively. TriggerManager delivers these commands as a
 * ScriptTarget trigger's animationID.
 */
using DG.Tweening;
using System;
using UnityEngine;

namespace Mibeza
{
    public class TargetableAudioObject : ScriptTarget
    {
        [SerializeField] AudioSource audioSource;
        [SerializeField] float fadeInOutTime = 2.0f;

        [SerializeField] private string path;

        float _volume;

        public override string GetName()
        {
            // An empty or null path falls back to the game object's name.
            return (string.IsNullOrEmpty(path)) ? gameObject.name : path;
        }

        public void Start()
        {
            if (audioSource == null)
            {
                audioSource = GetComponent<AudioSource>();
            }
            // The volume at start becomes the level every later fade-in returns to.
            _volume = audioSource.volume;
        }

        public override void SetCommand(string action)
        {
            if (String.Compare("play", action, StringComparison.OrdinalIgnoreCase) == 0)
            {
                // Kills running fades first, so a pending fade-out cannot stop the clip that is
                // starting now.
                audioSource.DOKill();
                audioSource.volume = 0;
                audioSource.Play();
                audioSource.DOFade(_volume, fadeInOutTime);
            }
            else if (String.Compare("stop", action, StringComparison.OrdinalIgnoreCase) == 0)
            {
                audioSource.DOFade(0, fadeInOutTime).OnComplete(() =>
                {
                    audioSource.Stop();
                });
            }
            else
            {
                Debug.Log("Unknown action of " + action + " sent");
            }
        }


    }
}
