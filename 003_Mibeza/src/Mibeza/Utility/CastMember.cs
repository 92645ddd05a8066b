/*
 * A serialisable pairing of a character with a bank ID and an optional animation set that
 * overrides the character's default one.
 */
using System;
using Mibeza.Avatars;
using UnityEngine;

namespace Mibeza.Utility
{
    [Serializable]
    public class CastMember
    {
        public string character;
        public string bankID;
        [Tooltip("If you want to override the default animation set for this character, select it here")]
        public AvatarAnimationSet customAnimationSet;
    }
}
