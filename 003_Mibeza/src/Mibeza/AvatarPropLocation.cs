using Mibeza.Avatars;
using UnityEngine;

namespace Mibeza
{
    // Used for adding anchor offsets to animated props the avatar is holding
    public class AvatarPropLocation : PropLocation
    {
        public string nameExtension;

        private Avatars.Avatar avatar;

        public void Awake()
        {
            avatar = GetComponentInParent<Avatars.Avatar>();
        }

        public override string GetPath()
        {
            // Prefixing with the avatar's object name keeps prop paths distinct between avatars.
            // Without a parent avatar, the bare extension is used.
            if (avatar)
                return avatar.gameObject.name + "/" + nameExtension;

            return nameExtension;
        }
    }
}
