/*
 * Drives crowd reactions. On Awake it gathers every LODAvatar in the scene into an audience list
 * and subscribes to the PerformanceTrackerManager's analysis event. Each analysis passes a stance
 * and a coverage fraction. That fraction of the audience is picked, and the neutral members among
 * them play a random animation tag configured for the stance and take a matching emotion. A
 * per-stance score and count then accumulate. OnDestroy unsubscribes from the same tracker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Mibeza.Avatars;

public class AudienceReactionsManager : MonoBehaviour
{
    /// <summary>
    /// Wraps one scene avatar; currentStance is an expression-bodied property, so it reads the
    /// avatar's stance afresh on every access.
    /// </summary>
    private class AudienceMember
    {
        public LODAvatar    LODAvatar;
        public Stances      currentStance => LODAvatar.currentStance;
    }

    /// <summary>
    /// Inspector-configured pairing of a stance with an animation tag; several entries may share a
    /// stance, which gives a pool of tags to choose from.
    /// </summary>
    [Serializable]
    public class AudienceReaction
    {
        public Stances      stance;
        public string       animationTag;

        public AudienceReaction(Stances stance, string animationTag)
        {
            this.stance = stance;
            this.animationTag = animationTag;
        }
    }

    /// <summary>
    /// Running totals per stance: score sums the coverage fractions received and count sums the
    /// events.
    /// </summary>
    [Serializable]
    private class AudienceStanceScore
    {
        public Stances      stance;
        public float        score;
        public int          count;
    }

    [SerializeField]
    List<AudienceReaction>                  audienceReactions;

    [SerializeField]
    List<AudienceStanceScore>               audienceScores;

    PerformanceTrackerManager               userPerformanceTracker;
    List<AudienceMember>                    audience;

    void Awake()
    {
        Init();
    }

    void Init()
    {
        audience = new List<AudienceMember>();
        var slist = FindObjectsOfType<LODAvatar>().ToList();

        foreach (var s in slist)
        {
            audience.Add(new AudienceMember { LODAvatar = s });
        }

        userPerformanceTracker = FindObjectOfType<PerformanceTrackerManager>();
        if (userPerformanceTracker)
        {
            userPerformanceTracker.OnUserPerformanceAnalysis += ReceiveAudienceReaction;
        }
        
        // Replaces any inspector values, so totals start at zero each run and only Engaged and
        // Unengaged are ever scored.
        audienceScores = new List<AudienceStanceScore>
        {
            new AudienceStanceScore { stance = Stances.Engaged,    count = 0, score = 0.0f },
            new AudienceStanceScore { stance = Stances.Unengaged,  count = 0, score = 0.0f },
        };
    }

    void ReceiveAudienceReaction(Stances audienceStance, float coverage)
    {
        // The audience is reordered by Shuffle before Take, so which members react depends on that
        // order.
        audience.Shuffle();

        // The cast truncates: 10 members at coverage 0.35 gives 3, coverage 1 takes everyone and 0
        // takes no one.
        var group = audience.Take((int)(audience.Count * coverage)).ToList();
        var tags = GetAudienceReactionTags(audienceStance);

        foreach (var s in group)
        {
            // Only neutral members react, so avatars already holding a stance are left alone; with
            // no tags for the stance nobody animates, but the score below still updates.
            if (tags.Count > 0 && s.currentStance == Stances.Neutral)
            {
                // Random.Range with int arguments excludes the upper bound, so the index is always
                // within the list.
                var tag = tags[UnityEngine.Random.Range(0, tags.Count)];

                s.LODAvatar.Animate(tag, audienceStance, 1, 0.0f);

                // Stances other than Engaged and Unengaged animate but keep their current emotion.
                switch (audienceStance)
                {
                    case Stances.Engaged:
                        s.LODAvatar.SetEmotionTo(Emotions.Happy);
                        break;

                    case Stances.Unengaged:
                        s.LODAvatar.SetEmotionTo(Emotions.Indecision);
                        break;

                }
            }
        }

        // Two Engaged events at coverage 0.5 and 0.25 leave score 0.75 and count 2, a mean of
        // 0.375.
        foreach (var item in audienceScores)
        {
            if (item.stance == audienceStance)
            {
                item.score += coverage; // track an overall score based on percentage of audience seeing it correctly
                item.count += 1;        // track cumulative totals separate to tracking perf events not making it to Data Aggregator
            }
        }
    }

    List<string> GetAudienceReactionTags(Stances stance)
    {
        var ret = new List<string>();

        for (int i = 0; i < audienceReactions.Count; i++)
        {
            if (audienceReactions[i].stance == stance)
            {
                ret.Add(audienceReactions[i].animationTag);
            }
        }

        return ret;
    }

    void OnDestroy()
    {
        if (userPerformanceTracker)
        {
            userPerformanceTracker.OnUserPerformanceAnalysis -= ReceiveAudienceReaction;
        }
    }
}
