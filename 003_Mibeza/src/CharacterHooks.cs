/*
 * Seats named avatars in environment seats when an animation reaches given speech parts. While
 * enabled it listens to AnimationManager's speech-part event, and on enable it caches
 * AvatarManager and EnvironmentManager. Entries in the inspector list are keyed by speech id. Each
 * matching entry either seats its avatar at once or runs a fade coroutine around the move.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mibeza.Animation;
using Mibeza.Avatars;
using Mibeza;

/// <summary>
/// Didn't need this hook complicated so these are all hard coded into personalStory hooks
/// </summary>
public class CharacterHooks : MonoBehaviour
{
    [System.Serializable]
    public class CameraHookInfo
    {
        public string id;
        public string characterName;
        public string seat;
        /// <summary>
        /// When set, the move is hidden behind a screen fade, and delayTime is how many seconds the
        /// screen stays dark after seating.
        /// </summary>
        public bool fade;
        public float delayTime;
    }

    public List<CameraHookInfo> characterHookInfo = new List<CameraHookInfo>();

    AvatarManager avatarManager;
    EnvironmentManager environmentManager;

    void OnEnable()
    {
        Mibeza.Utility.Singleton<AnimationManager>.Instance.OnSpeechPartChange += OnSpeechChange;
        avatarManager = Mibeza.Utility.Singleton<AvatarManager>.Instance;
        environmentManager = Mibeza.Utility.Singleton<EnvironmentManager>.Instance;
    }

    void OnDisable()
    {
        Mibeza.Utility.Singleton<AnimationManager>.Instance.OnSpeechPartChange -= OnSpeechChange;
    }

    public void OnSpeechChange(string _id)
    {
        foreach (CameraHookInfo t in characterHookInfo)
        {
            if (_id != t.id)
            {
                continue;
            }

            if (t.fade)
            {
                StartCoroutine(MoveCharacterCR(t.characterName, t.seat, t.delayTime));
                continue;
            }
            avatarManager.GetAvatar(t.characterName, true).PlaceInSeat(environmentManager.GetSeat(t.seat));
        }
    }

    /// <summary>
    /// Fades out, seats the avatar, waits delay seconds, then fades in. Each fade is awaited before
    /// the next step, so the seat change happens only while the screen is dark.
    /// </summary>
    private IEnumerator MoveCharacterCR(string name, string seat, float delay)
    {
        yield return Mibeza.Utility.ScreenFade.Active.FadeOutCR();
        avatarManager.GetAvatar(name, true).PlaceInSeat(environmentManager.GetSeat(seat));
        yield return new WaitForSeconds(delay);
        yield return Mibeza.Utility.ScreenFade.Active.FadeInCR();
    }

}
