/*
 * Plays back a user recording by creating the Playback sequence from the bank and configuring it
 * from this node.
 */
using Mibeza;
using UnityEngine;
using XNode;


[CreateNodeMenu("Common/User Playback")]
public class PlaybackNode : StepNode
{
    private const string SEQUENCE_NAME = "Playback";

    public RecordingData recordingData;
    [SerializeField] private PlaybackSequence.PlaybackType playbackType;
    [SerializeField] private bool overrideTakeID;
    [SerializeField] private string takeID;
    [SerializeField] private string otherAvatar;
    [SerializeField] private float fadeTime = 0.25f;
    [SerializeField] private bool doNotChangeCamera;

    [Tooltip("If the next node is pelnetro, then you should UNTICK (false) this bool to avoid unnecessary body swaps")]
    [SerializeField]
    private bool returnToRecordedBodyAfterPlayback = true;

    [SerializeField] private bool multiTakePlayback;

    public override void OnEnter()
    {
        base.OnEnter();

        

        PlaybackSequence seq = InstantiateSequenceFromBank<PlaybackSequence>(SEQUENCE_NAME);
        seq.playbackType = playbackType;
        seq.recordingData = recordingData;
        // Returning to the recorded body applies only to FromUserAvatar playback; every other type
        // forces false, whatever the inspector value.
        seq.returnToRecordedBodyAfterPlayback =
            playbackType == PlaybackSequence.PlaybackType.FromUserAvatar ? returnToRecordedBodyAfterPlayback : false;
        // The take defaults to the recording's own ID; when overrideTakeID is set, takeID is used
        // instead.
        seq.takeID = overrideTakeID ? takeID : recordingData.ID;
        seq.otherPlaybackAvatar = otherAvatar;
        seq.fadeTime = fadeTime;
        seq.doNotChangeCamera = doNotChangeCamera;
        seq.multiTakePlayback = multiTakePlayback;
    }
}
