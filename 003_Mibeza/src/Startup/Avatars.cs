using Animancer;
using Mibeza.Avatars;
using RootMotion.FinalIK;
using UnityEngine;
using UnityEngine.AddressableAssets;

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
            bank.avatarInfos.Add(AvatarInfo("Alex", Gender.Female));
            bank.avatarInfos.Add(AvatarInfo("Sam", Gender.Male));
            return bank;
        }

        static AvatarBank.AvatarInfo AvatarInfo(string id, Gender gender)
        {
            string guid = Guid("avatar/" + id);
            Addressables.Register(guid, () => AvatarPrefab(id, gender));
            return new AvatarBank.AvatarInfo
            {
                ID = id,
                documentID = id,
                avatarAddressableReference = new AssetReference(guid),
                // Blank pictures, named for the avatar they stand for.
                avatarSelectionImage = new Sprite { name = id },
                closeupImage = new Sprite { name = id },
                closeupImageSmile = new Sprite { name = id },
                gender = gender,
                canBeUser = true,
                partOfBuild = true,
            };
        }

        /// <summary>
        /// A placeholder avatar: the components that Avatar, its eyes, face, lip sync and recorder
        /// look up on the root, and the bones they find by name beneath it (root, pelvis, head,
        /// eyes with the "eyes" gaze target, hand pivots, a body mesh).
        /// </summary>
        static GameObject AvatarPrefab(string id, Gender gender)
        {
            var prefab = EngineLoop.NewPrefab(id);
            // The model (skeleton and body) that Animancer animates, at the avatar's origin.
            var model = Bone("Model", prefab.transform, 0f);
            model.gameObject.AddComponent<AnimancerComponent>();
            var root = Bone("root", model, 0f);
            var pelvis = Bone("pelvis", root, 0.9f);
            var head = Bone("head", pelvis, 0.7f);
            var eyes = Bone("eyes", head, 0.1f);
            eyes.gameObject.AddComponent<Mibeza.BSGazeTarget>().id = "eyes";
            var leftEye = Bone("LeftEye", head, 0.1f);
            var rightEye = Bone("RightEye", head, 0.1f);
            var leftArm = Bone("upperarm_l", pelvis, 0.5f);
            var rightArm = Bone("upperarm_r", pelvis, 0.5f);
            Bone("left_hand_pivot", Bone("hand_l", leftArm, -0.5f), 0f);
            Bone("right_hand_pivot", Bone("hand_r", rightArm, -0.5f), 0f);
            var body = Bone("Body", model, 0f);
            var mesh = body.gameObject.AddComponent<SkinnedMeshRenderer>();
            mesh.sharedMesh = new Mesh();

            var ik = prefab.AddComponent<VRIK>();
            ik.references.root = root;
            ik.references.pelvis = pelvis;
            ik.references.head = head;
            ik.references.leftUpperArm = leftArm;
            ik.references.rightUpperArm = rightArm;
            prefab.AddComponent<LookAtIK>();
            var eyesAndHead = prefab.AddComponent<EyesAndHead>();
            eyesAndHead.headBone = head;
            eyesAndHead.eyeForward = eyes;
            eyesAndHead.eyeBones = new[] { leftEye, rightEye };
            var voice = prefab.AddComponent<AudioSource>();
            var face = prefab.AddComponent<Face>();
            face.blinkingEnabled = false;
            var lipSync = prefab.AddComponent<SpeechBlend>();
            lipSync.headMesh = mesh;
            lipSync.voiceAudioSource = voice;
            lipSync.face = face;
            lipSync.mouthShapes = ScriptableObject.CreateInstance<MouthShapes>();
            lipSync.mouthShapes.mouthShapes = new[] { new MouthShape { blendshapeName = "mouthOpen", jawMovementScale = 1f } };
            prefab.AddComponent<PlayerIKRecorder>();
            var avatar = prefab.AddComponent<Avatar>();
            avatar.gender = gender;
            // The placeholder's bones are Y-up, so its root needs no turn.
            avatar.rootRot = Quaternion.identity;
            avatar.embodyExclusiveRenderers = new Renderer[0];
            return prefab;
        }

        static Transform Bone(string name, Transform parent, float height)
        {
            var bone = new GameObject(name).transform;
            bone.SetParent(parent, false);
            bone.localPosition = Vector3.up * height;
            return bone;
        }
    }
}
