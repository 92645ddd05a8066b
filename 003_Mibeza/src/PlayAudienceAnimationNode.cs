/*
 * Starts an animation on every LODAvatar found in the scene and exits at once, without waiting for
 * the animations. Each avatar gets a delay of 0 and a speed of 1 unless the matching random option
 * is on. With that option on, each avatar draws its own value from the configured range.
 */
using Mibeza;
using Mibeza.Avatars;
using UnityEngine;
using XNode;
using AudienceManager = Mibeza.Avatars.AudienceManager;


[CreateNodeMenu("Animations/LOD Avatars animation")]
public class PlayAudienceAnimationNode : StepNode
{
    [SerializeField]
    private string animationTag;
    [SerializeField]
    private Stances stance;
    [SerializeField, Header("Delay")]
    private bool randomDelay;
    [SerializeField]
    private float minDelay;
    [SerializeField]
    private float maxDelay;

    [SerializeField, Header("Speed")]
    private bool randomSpeed;
    [SerializeField]
    private float minSpeed;
    [SerializeField]
    private float maxSpeed;

    public override void OnEnter()
    {
        base.OnEnter();

        var avatars = FindObjectsOfType<LODAvatar>();
        foreach (LODAvatar avatar in avatars)
        {
            var avatarDelay = 0f;
            var avatarSpeed = 1f;

            // The float form of Random.Range includes both ends; for example, min 0 and max 2 give
            // each avatar its own delay anywhere from 0 to 2.
            if (randomDelay)
                avatarDelay = Random.Range(minDelay, maxDelay);

            if (randomSpeed)
                avatarSpeed = Random.Range(minSpeed, maxSpeed);

            avatar.Animate(animationTag, stance, delay: avatarDelay, speed: avatarSpeed);
        }

        OnExit();
    }
}
