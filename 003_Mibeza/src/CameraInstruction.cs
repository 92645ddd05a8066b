/*
 * Holds one camera cue: a time code, a direction ID that CameraDirector looks up, and the
 * transition used to reach it.
 */
using System;
using UnityEngine;

[Serializable]
public class CameraInstruction 
{
    public float timeCode;
    public string cameraDirectionID;
    public CameraTransition transition;

    public CameraInstruction(float timeCode, string cameraDirectionID, CameraTransition transition)
    {
        this.timeCode = timeCode;
        this.cameraDirectionID = cameraDirectionID;
        this.transition = transition;
    }

    /// <summary>
    /// A null or empty ID makes CameraDirector ignore the whole cue.
    /// </summary>
    public bool IsAssigned()
    {
        return !string.IsNullOrEmpty(cameraDirectionID);
    }
}
