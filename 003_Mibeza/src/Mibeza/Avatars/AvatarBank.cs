/*
 * A scriptable asset that lists the known avatars: IDs, addressable prefab reference, selection
 * and close-up images, demographic enums, and whether a user may embody each one. Lookups scan
 * avatarInfos linearly in list order. loadedAvatar is not serialized, so it is empty each time the
 * asset loads until runtime code sets it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Serialization;

namespace Mibeza.Avatars
{
    [CreateAssetMenu(fileName = "avatarBank", menuName = "Avatar/AvatarBank")]
    public class AvatarBank : ScriptableObject
    {
        public List<AvatarInfo> avatarInfos = new List<AvatarInfo>();
        /// <summary>
        /// A cast member with this bankID is loaded in AvatarManager.LoadCast with the bank ID the
        /// user avatar was last set up from.
        /// </summary>
        public const string USER_AVATAR_TWIN_ID = "User_Twin_Avatar*";
        public const string MIBEZA_INTERNAL_TEST_TAG = "PelnetroInternalTest";
        public const string GENERIC_USER_TAG = "genericuser";


        [System.Serializable]
        public class AvatarInfo
        {
            public string ID;
            public string documentID;
            public AssetReference avatarAddressableReference;

            public Sprite avatarSelectionImage;

            [FormerlySerializedAs("secondaryImage")]
            public Sprite closeupImage;

            [FormerlySerializedAs("secondaryImage")]
            public Sprite closeupImageSmile;

            public Gender gender;
            public AgeGroup ageGroup;
            public RaceGroup raceGroup;
            public bool canBeUser;

            [System.NonSerialized]
            public GameObject loadedAvatar;

            /// <summary>
            /// AvatarManager offers an avatar as a user choice only when this flag is set, its
            /// reference key is valid and canBeUser is true.
            /// </summary>
            [HideInInspector]
            public bool partOfBuild = true;
        }


        /// <summary>
        /// Matches ID case-sensitively and returns the first match. A miss logs an error and
        /// returns null, so callers must check.
        /// </summary>
        public AvatarInfo GetAvatarInfoByID(string id)
        {
            foreach (AvatarInfo info in avatarInfos) {
                if (info.ID.Equals(id)) {
                    return info;
                }
            }
            Debug.LogError("Could not find avatar with id: " + id);
            return null;
        }

        /// <summary>
        /// Results follow bank order, not input order, and an ID repeated in the input is added
        /// once per repeat: input [B, A, B] against bank [A, B] gives [A, B, B].
        /// </summary>
        public List<AssetReference> GetAvatarReferencesFromStrings(string[] avatars)
        {
            List<AssetReference> references = new List<AssetReference>();

            foreach (AvatarInfo avatarInfo in avatarInfos) {
                foreach (string currentString in avatars) {
                    if (currentString == avatarInfo.ID) {
                        references.Add(avatarInfo.avatarAddressableReference);
                    }
                }
            }

            return references;
        }

        /// <summary>
        /// Filters on canBeUser only, so entries with partOfBuild false or an invalid reference are
        /// still returned.
        /// </summary>
        public List<AssetReference> GetUserAvatars()
        {
            List<AssetReference> result = new List<AssetReference>();

            foreach (AvatarInfo avatarInfo in avatarInfos) {
                if (avatarInfo.canBeUser) {
                    result.Add(avatarInfo.avatarAddressableReference);
                }
            }

            return result;
        }
    }
}
