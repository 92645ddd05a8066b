/*
 * Unloads each listed character's avatar through the avatar manager, by name, then leaves at once
 * through the exit port without waiting on anything.
 */
using UnityEngine;
using XNode;

namespace Mibeza.Avatars
{
    [CreateNodeMenu("Common/Unload Avatar")]
    public class UnloadAvatarNode : StepNode
    {
        [SerializeField] private string[] characters;

        public override void OnEnter()
        {
            base.OnEnter();
            
            foreach (var character in characters)
            {
                Utility.Singleton<AvatarManager>.Instance.UnloadAvatar(character);
            }

            OnExit();
        }
    }
}
