/*
 * Moves each listed avatar into the named seat from the environment manager, then exits at once.
 */
using System;
using Mibeza.Avatars;
using Mibeza.Utility;
using XNode;

namespace Mibeza
{
    [CreateNodeMenu("Common/Reposition Avatar")]
    [Node.NodeTint("#007b94")]
    public class RepositionNode : StepNode
    {
        [Serializable]
        public class Reposition {
            public string avatar;
            public string newSeat;
        }
        public Reposition[] repositions;
        
        public override void OnEnter()
        {
            base.OnEnter();
            foreach (Reposition reposition in repositions)
            {
                // The ?. only covers a missing avatar manager, in which case the move for that
                // entry is skipped.
                Singleton<AvatarManager>.Instance?.GetAvatar(reposition.avatar).PlaceInSeat(Singleton<EnvironmentManager>.Instance.GetSeat(reposition.newSeat));
            }
            OnExit();
        }
    }
}
