/*
 * A sequence step that assigns the session a segmentation group once: users who agreed to the
 * agreement key get a random entry from segmentIDs, others get the first; the choice is saved
 * locally and reported.
 */
using System.Collections;
using Mibeza;
using Mibeza.Utility;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Use this sequence object to pick a random, A/B or C/D/E version of the same lesson course.
/// </summary>
public class UserSegmentationSelectionSequence : Sequence
{
    [Tooltip("If this field is filled then the user must agree to segmented, otherwise default group is selected")]
    public string agreementKey;

    [Tooltip("Put segmentation IDs in here - the first entry is default")]
    public string[] segmentIDs;

    protected override IEnumerator TimelineCR()
    {
        PickSegment();

        yield return null;
    }

    private void PickSegment()
    {
        var session = Singleton<ScenarioManager>.Instance.currentSession;

        // already selected a segmentation for this session
        if (!string.IsNullOrEmpty(session.segmentationGroup))
        {
            return;
        }

        var usersHasAgreedTo = (Singleton<UserProfileManager>.Instance?.userProfile).UserHasAgreedTo(agreementKey);

        // Integer Random.Range excludes its max, so three IDs give index 0, 1 or 2 with equal
        // chance; segmentIDs must be non-empty or the indexing throws.
        int id = usersHasAgreedTo ? Random.Range(0, segmentIDs.Length) : 0;

        session.segmentationGroup = (string)segmentIDs[id].Clone();

        // Saved at once so a reloaded session keeps its group, which the early return above then
        // preserves.
        Singleton<ScenarioManager>.Instance.SaveCurrentSessionToLocalStorage();

        ReportingManager.Handler?.PostEvent(ReportingEvents.Verbs.Segmented, session.segmentationGroup, JsonConvert.SerializeObject(new ReportingEvents.SegmentedEvent()));
    }
}
