/*
 * Searches this object's hierarchy with Scenegraph.FindInChildren for four CC_Base_ nodes (body,
 * both eyes, jaw root) and renames each one it finds to the name shown; any lookup that returns
 * nothing is skipped.
 */
using Mibeza.Utility;
using UnityEngine;

public class PrepareCC3Avatar : MonoBehaviour
{
    public void PrepareCC3AvatarForConfiguration()
    {
        var body = Scenegraph.FindInChildren(this.gameObject.transform, "CC_Base_Body");
        if (body) body.name = "Neutral";

        var leftEyeball = Scenegraph.FindInChildren(this.gameObject.transform, "CC_Base_L_Eye");
        if (leftEyeball) leftEyeball.name = "l_Eyeball";

        var rightEyeball = Scenegraph.FindInChildren(this.gameObject.transform, "CC_Base_R_Eye");
        if (rightEyeball) rightEyeball.name = "r_Eyeball";

        var jawRoot = Scenegraph.FindInChildren(this.gameObject.transform, "CC_Base_JawRoot");
        if (jawRoot) jawRoot.name = "Jaw_Root";
    }
}
