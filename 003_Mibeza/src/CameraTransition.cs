/*
 * Wraps the transition type CameraDirector switches on: none, fade or lerp.
 */
using System;

[Serializable]
public class CameraTransition
{
    public CameraTransitionType type;
    public CameraTransition(CameraTransitionType type)
    {
        this.type = type;
    }
}
