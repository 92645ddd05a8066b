/*
 * Finds which listed recording take has the highest average volume and stores its ID in the
 * session state "takeIDHighestVolume". It stops without writing anything when the
 * voiceAlternativeInput setting is on.
 */
using System.Collections;
using Mibeza;
using UnityEngine;
using Mibeza.Utility;

public class CompareRecordingTakesSequence : Sequence
{
    [SerializeField] private RecordingData recordingData;
    [SerializeField] private string[] recordingTakesIDs;

    protected override IEnumerator TimelineCR()
    {
        var highestVolumeTakeID = "";
        // A starting value below any expected average. Because the comparison below is strict,
        // ties keep the earlier take: averages 0.3, 0.5 and 0.5 pick the second ID.
        var highestVolume = -10000.0f;

        var isVoiceAlternateInputEnabled = ConfigManager.GetBool("voiceAlternativeInput", false);

        //If external voice input is enabled, no recordings are saved, so return early and do not check
        if (isVoiceAlternateInputEnabled)
            yield break;
        
        
        foreach (var takeID in recordingTakesIDs)
        {
            var avgVolume = recordingData.recordingTakeData.GetRecording(takeID).voiceRecording.GetAverageVolume();
            if (avgVolume > highestVolume)
            {
                highestVolume = avgVolume;
                highestVolumeTakeID = takeID;
            }
        }

        ScenarioManager.Instance.currentSession.SetState("takeIDHighestVolume", highestVolumeTakeID);
        yield return null;
    }
}
