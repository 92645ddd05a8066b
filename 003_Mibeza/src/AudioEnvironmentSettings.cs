using Mibeza.Audio;
using DG.Tweening;
using UnityEngine;
using static Mibeza.Audio.AudioSpatialization;

/// <summary>
/// AudioSource helpers that use DOTween fades. Each returns the source so calls can be chained.
/// </summary>
public static class AudioSourceExtensions
{
    /// <summary>
    /// Stops an audio source with a fade out
    /// </summary>
    /// <param name="ob">Audio source</param>
    /// <param name="fadeTime">Time to take to fade out</param>
    /// <returns>The audiosource</returns>
    public static AudioSource StopWithFade(this AudioSource ob, float fadeTime, bool destroy = true)
    {
        // A zero fade stops at once, and volume is left untouched. The destroy parameter is not
        // read.
        if (fadeTime == 0)
        {
            ob.Stop();
        }
        else
        {
            // After a fade the volume stays at 0, so replaying needs PlayWithFade or a volume
            // reset.
            ob.DOFade(0, fadeTime).OnComplete(() =>
            {
                ob.Stop();
            });
        }
        
        return ob;
    }

    /// <summary>
    /// Plays an audio source with a fade in
    /// </summary>
    /// <param name="fadeTime">Time to take to fade in</param>
    /// <param name="endVolume">The final volume for the audiosource</param>
    /// <returns>The audiosource</returns>
    public static AudioSource PlayWithFade(this AudioSource ob, float fadeTime, float endVolume = 1)
    {
        // Starts from silence whatever the previous volume was; a fade-out still running is
        // killed, so its completion does not stop the new play.
        ob.DOKill();
        ob.volume = 0;
        ob.Play();
        ob.DOFade(endVolume, fadeTime);

        return ob;
    }
    /// <summary>
    /// Plays an audio source after a certain amount of time
    /// </summary>
    /// <param name="delay">The delay in seconds</param>
    /// <returns>The audiosource</returns>
    public static AudioSource PlayAfter(this AudioSource ob, float delay)
    {
        ob.PlayDelayed(delay);
        return ob;
    }
    /// <summary>
    /// Randomises the volume and pitch of an audio source
    /// </summary>
    /// <param name="volumeVariance">The amount to randomise the volume up and down by</param>
    /// <param name="pitchVariance">The amount to randomise the pitch up and down by</param>
    /// <returns>The audiosource</returns>
    public static AudioSource Randomise(this AudioSource ob, float volumeVariance, float pitchVariance)
    {
        // Volume is clamped to 0..1. Pitch is not clamped and shifts from its current value each
        // call, so repeated calls drift.
        ob.volume = Mathf.Clamp01(ob.volume + Random.Range(-1f, 1f) * volumeVariance);
        ob.pitch += Random.Range(-1f, 1f) * pitchVariance;
        return ob;
    }
}
/// <summary>
/// Chooses reverb for the room type. The roomType index selects from MixerGroupNames.
/// </summary>
public class AudioEnvironmentSettings : MonoBehaviour
{
    public enum RoomType
    {
        Small,
        Large
    }
    /// <summary>
    /// Must stay in the same order as RoomType, since it is indexed by the enum value.
    /// </summary>
    static readonly string[] MixerGroupNames =
    {
        "Small_Reverb",
        "Large_Reverb"
    };

    [SerializeField] private RoomType roomType;
    public RoomType Type => roomType;

    private void Start()
    {
        var mixer = AudioController.Instance.mixer;
        mixer.AudioMixer.FindMatchingGroups("Environmental/" + MixerGroupNames[(int)roomType]);
        // The room's snapshot holds its reverb settings.
        mixer.AudioMixer.FindSnapshot(MixerGroupNames[(int)roomType]).TransitionTo(0);
    }
}
