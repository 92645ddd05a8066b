using Mibeza.Avatars;
using UnityEngine;

namespace Mibeza.Startup
{
    public static partial class DemoContent
    {
        /// <summary>
        /// The avatars that can be chosen and cast; each is a placeholder registered as its
        /// addressable.
        /// </summary>
        public static AvatarBank Avatars()
        {
            var bank = ScriptableObject.CreateInstance<AvatarBank>();
            return bank;
        }
    }
}
