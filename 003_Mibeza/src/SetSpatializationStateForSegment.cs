/*
 * A sequence step that turns on the audio spatialization override when the session's segmentation
 * group equals the configured segment, then ends after one frame; it never turns the override off.
 */
using System.Collections;
using UnityEngine;
using Mibeza;
using Mibeza.Audio;
using Mibeza.Utility;

public class SetSpatializationStateForSegment : Sequence
{
    [SerializeField] private string overrideForSegment;

    protected override IEnumerator TimelineCR()
    {
        if (Singleton<ScenarioManager>.Instance.currentSession.segmentationGroup == overrideForSegment)
        {
            AudioSpatialization.Override = true;
        }

        yield return null;
    }
}
