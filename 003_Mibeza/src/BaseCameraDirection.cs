/*
 * A serializable camera direction whose base PlayDirection only logs its ID and ignores animate;
 * subclasses can override it.
 */
using System;
using UnityEngine;

[Serializable]
public class BaseCameraDirection
{
    public string ID;
    public bool hideEmbodiedAvatar;

    public virtual void PlayDirection(bool animate = false)
    {
        BSLogger.Log($"Camera Direction played ID: {ID}", BSLogger.LogClassification.Info);
    }
}
