using System;

using Mibeza;
using static Mibeza.Avatars.Avatar;
using UnityEngine;
using Mibeza.Utility;
using Mibeza.VR;
using Random = UnityEngine.Random;
using Avatar = Mibeza.Avatars.Avatar;
using Mibeza.Avatars;
using System.Collections.Generic;

/// <summary>
/// Places the camera at the pov avatar's head height and aims it at the average of the targets.
/// </summary>
[Serializable]
public class POVCameraDirection : BaseCameraDirection
{
    public string pov;
    public List<string> targets = new List<string>();

    public POVCameraDirection(string pov = "", List<string> targets = null)
    {
        this.pov = pov;
        this.targets = targets;
    }

    public override void PlayDirection(bool animate = false)
    {
        base.PlayDirection(false);

        AvatarManager avatarManager = AvatarManager.Instance;
        CameraController camController = Singleton<PlayerRigManager>.Instance.ActiveRig.CameraController;

        // Get the average position between all the targets
        Vector3 targetsAveragePosition = Vector3.zero;
        // No targets, or an empty pov, means the direction does nothing.
        if (targets == null || targets.Count == 0)
        {
            return;
        }

        if (string.IsNullOrEmpty(pov))
        {
            return;
        }

        int totalTargets = 0;
        foreach (var target in targets)
        {
            var targetAvatar = avatarManager.GetAvatar(target);
            if (targetAvatar)
            {
                targetsAveragePosition += targetAvatar.AverageHeadPosition;
            }
            else
            {
                //  Some markers are not avatars, so look for a camera target in the scene
                CameraTarget cameraTarget = Array.Find(UnityEngine.Object.FindObjectsOfType<CameraTarget>(), x => x.cameraTargetID == target);
                
                if (cameraTarget)
                {
                    targetsAveragePosition += cameraTarget.targetPosition;
                }
            }

            // The count goes up even for a target that resolved to nothing, so that target adds
            // zero to the average. For example, targets at heights 2 and nothing give an average
            // of 1.
            totalTargets++;
        }

        targetsAveragePosition /= totalTargets;

        // Get the avatar whose point of view is used
        Avatar povAvatar = avatarManager.GetAvatar(pov, true);

        // Set the camera position in front of the pov character at same height, then adjust the angle to look at the target

        camController.SetPosition(povAvatar.transform.position + Vector3.up * (povAvatar.HeadTransform.position.y - povAvatar.transform.position.y));
        // The 60 and 7 values are passed to LookAt along with the animate flag.
        camController.LookAt(targetsAveragePosition, 60f, 7f, animate);
    }
}
