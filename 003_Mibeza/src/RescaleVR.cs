/*
 * Scales an avatar to fit the player's reach. Start can read hand and shoulder spans from
 * PlayerPrefs, clamped to the set ranges, and then calls Resize. Resize scales the whole rig,
 * spreads the clavicles and rescales the shoulders and hands to match the player's arm length.
 */
using Mibeza;
using UnityEngine;

public class RescaleVR : MonoBehaviour
{
    [Header("Player Measurements")]
    public bool getPlayerMeasurementsFromPlayerPrefs;
    public float minPlayerHandsDist;
    public float maxPlayerHandsDist;
    public float minPlayerShouldersDist;
    public float maxPlayerShouldersDist;
    public float playerHandsDistance = 165.0f;
    public float playerShouldersDistance;
    [Header("Avatar Measurements")] 
    public float avatarHeight = 180.0f;
    public float avatarHandsDistance = 140.0f;

    public float avatarShouldersDistance;
    [Header("Avatar bones")]
    public Transform rightClavicle;
    public Transform leftClavicle;
    public Transform rightShoulder;
    public Transform leftShoulder;
    public Transform rightHand;
    public Transform leftHand;
    public Transform eyePosition;
    
    private void Start()
    {
        if (getPlayerMeasurementsFromPlayerPrefs)
        {
            // GetFloat returns 0 for a missing key, so an unset value ends up at the minimum. When
            // min exceeds max, the max check runs last and wins.
            var handsDist = PlayerPrefs.GetFloat("PlayerHandsDistance");
            if (handsDist < minPlayerHandsDist)
                handsDist = minPlayerHandsDist;
            if (handsDist > maxPlayerHandsDist)
                handsDist = maxPlayerHandsDist;
            var shouldersDist = PlayerPrefs.GetFloat("PlayerShoulderDistance");
            if (shouldersDist < minPlayerShouldersDist)
                shouldersDist = minPlayerShouldersDist;
            if (shouldersDist > maxPlayerShouldersDist)
                shouldersDist = maxPlayerShouldersDist;
            
            playerHandsDistance = handsDist;
            playerShouldersDistance = shouldersDist;
        }
        Resize(); 
    }

    public void Resize()
    {
        // Uniform scale from the hand span. For example, 165 × 1.1 / 180 ≈ 1.008.
        float s = (playerHandsDistance * 1.1f) / avatarHeight;
        transform.localScale = Vector3.one * s;

        // Moves the clavicles apart around their midpoint. The half-gap is scaled by the player to
        // avatar shoulder ratio, so a ratio of 1 leaves them where they are.
        Vector3 center = Vector3.Lerp(leftClavicle.position, rightClavicle.position, 0.5f);
        float size = Vector3.Distance(center, rightClavicle.position);
        float shoulderDistDecimal = playerShouldersDistance / avatarShouldersDistance;
        shoulderDistDecimal *= size;
        var dir = (rightClavicle.position - leftClavicle.position).normalized;
        rightClavicle.position = center + dir * shoulderDistDecimal;
        leftClavicle.position = center - dir * shoulderDistDecimal;
        
        // p is the player's reach per side and a is the avatar's, after the overall scale. For
        // example, player 165 and 40 gives p = 62.5, and avatar 140 and 40 at s ≈ 1.008 gives a ≈
        // 50.4, so the shoulders scale by about 1.24.
        float p = (playerHandsDistance - playerShouldersDistance) * 0.5f;
        float a = s * ((avatarHandsDistance - avatarShouldersDistance) * 0.5f);
        leftShoulder.transform.localScale =  Vector3.one * (p/a);
        rightShoulder.transform.localScale = Vector3.one * (p/a);
        // The hands get the reciprocal factor, about 0.81 in that example.
        leftHand.transform.localScale =  Vector3.one * (1/(p/a));
        rightHand.transform.localScale = Vector3.one * (1/(p/a));
    }
}
