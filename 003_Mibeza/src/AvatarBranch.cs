/*
 * Routes the graph to an output port named after the user's current avatar. It falls back to the
 * noAvatar port when no avatar is set, and to the default exit when no port has that name.
 * GetUserAvatars creates those ports in advance by adding one dynamic output for each avatar ID
 * the avatar manager returns. OnEnter must cache the manager singletons first, because OnExit
 * reads the user profile manager that OnEnter stores.
 */
using System.Collections.Generic;
using Mibeza;
using Mibeza.Avatars;
using UnityEngine;
using Mibeza.Utility;
using XNode;

[Node.NodeTint("#2e1940"), Node.CreateNodeMenu("Flow/Branch/Branch on Avatar")]
public class AvatarBranch : StepNode
{
    public Scenario scenario;
    AvatarManager avatarManager;
    ScenarioManager scenarioManager;
    UserProfileManager userProfileManager;
    [Output]
    public Empty noAvatar;

    public void GetUserAvatars()
    {
        // Nothing happens until a scenario is assigned. The avatar manager is fetched here in case
        // OnEnter has not cached it yet.
        if (scenario == false) return;
        if (avatarManager == null) avatarManager = Singleton<AvatarManager>.Instance;
        List<string> avatarIDs = avatarManager.GetUserAvatarsIDsForUnit();
        foreach (string avatarID in avatarIDs)
        {
            bool portExists = false;
            foreach (var port in DynamicOutputs)
            {
                // Ports are matched by field name, so an avatar ID that already has a port is not
                // added a second time.
                if (port.fieldName == avatarID)
                {
                    portExists = true;
                }
            }

            if (!portExists)
            {
                AddDynamicOutput(typeof(Empty), Node.ConnectionType.Multiple, Node.TypeConstraint.None, avatarID);
            }
        }
    }

    /// <summary>
    /// Main branch function. Called whenever node is about to execute.
    /// </summary>
    public override void OnEnter() {
        avatarManager = Singleton<AvatarManager>.Instance;
        scenarioManager = Singleton<ScenarioManager>.Instance;
        userProfileManager = Singleton<UserProfileManager>.Instance;
        
        base.OnEnter();

        OnExit("exit");
    }

    public override void OnExit(string preferredExitPort = "exit")
    {
        if (string.IsNullOrEmpty(userProfileManager.userProfile.currentAvatar))
        {
            base.OnExit("noAvatar");
            return;
        }

        // The avatar ID replaces whatever port the caller passed. For example, an avatar "A1" with
        // an "A1" port exits there, while an avatar without a matching port leaves through "exit".
        preferredExitPort = userProfileManager.userProfile.currentAvatar;
        
        if(GetOutputPort(preferredExitPort) == null)
        {
            base.OnExit("exit");
            return;
        }
        
        base.OnExit(preferredExitPort);
    }
}
