/*
 * Shows one of several configured mirrors, either in front of the user or at a given transform,
 * and keeps its reflection updated every frame. ShowMirror picks a MirrorConfig by id, activates
 * its parent object, positions it, sets enableReflection and plays the show animation and sound.
 * Update then pushes enableReflection and the config's zoom to whichever renderer reflectionType
 * selects. In Camera mode the config's reflectCamera draws into a RenderTexture placed on the
 * surface material; in Mirror mode the MirroredSurfaceRenderer component does the drawing.
 * HideMirror plays the hide animation, and Disable runs two seconds later to switch everything
 * off.
 */
using Mibeza.Audio;
using Mibeza.Avatars;
using Mibeza.Utility;
using Mibeza.VR;
using System.Collections.Generic;
using UnityEngine.Animations;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using UnityEngine.XR;

namespace Mibeza
{
    public class MirrorController : Singleton<MirrorController>
    {
        [System.Serializable]
        public class MirrorConfig
        {
            public string id;
            public GameObject parentObj;
            [Range(0, 1)]
            public float zoom;
            public bool allowMirrorSurfaceRotation;
            public Camera reflectCamera;
            public Renderer renderSurface;
            public Vector2 resolution;
            public Animator animator;
        }

        public enum ReflectionType
        {
            Camera,
            Mirror
        }

        [SerializeField]
        private bool enableReflection;
        [SerializeField]
        private ReflectionType reflectionType;
        [SerializeField]
        [Tooltip("enable dynamic resolution for the mirror")]
        private bool dynamicResolution;
        [SerializeField]
        private float mirrorQualityScale = 1f;
        [SerializeField, FormerlySerializedAs("zoomScale")]
        private float maxZoomAmount = 3f;
        [SerializeField]
        private Material reflectCameraMaterial;
        [SerializeField]
        private MirroredSurfaceRenderer mirroredSurfaceRenderer;

        [SerializeField]
        private Material mirroredSurfaceMaterial;

        public List<MirrorConfig> mirrorConfigs = new List<MirrorConfig>();

        private MirrorConfig currentConfig;
        private CameraMirrorLight currentMirrorLight;

        private EnvironmentManager environmentManager;
        private PlayerRigManager playerRigManager;
        private AvatarManager avatarManager;

        /// <summary>
        /// Created on first use in Camera mode and reused for every later config, so its size comes
        /// from the first config shown; destroyed in OnDestroy.
        /// </summary>
        private RenderTexture renderTexture;

        // Mirror animation references
        public static int MIRROR_SHOW_ANIM = Animator.StringToHash("Show");

        public static readonly int MIRROR_SHOW_SOUND = AudioController.NameToHash("mirroropen");

        /// <summary>
        /// Reads and writes the zoom of the config chosen by ShowMirror, so a mirror must have been
        /// shown since Awake, which clears currentConfig.
        /// </summary>
        public float Zoom
        {
            get
            {
                return currentConfig.zoom;
            }
            set
            {
                currentConfig.zoom = value;
            }
        }

        void Awake()
        {
            environmentManager = Singleton<EnvironmentManager>.Instance;
            playerRigManager = Singleton<PlayerRigManager>.Instance;
            avatarManager = Singleton<AvatarManager>.Instance;

            // In Mirror mode, an unassigned renderer is looked up on this same GameObject.
            if (!mirroredSurfaceRenderer && reflectionType == ReflectionType.Mirror)
            {
                mirroredSurfaceRenderer = GetComponent<MirroredSurfaceRenderer>();
            }

            // Every mirror starts hidden until ShowMirror activates one.
            DisableMirrorObjs();

            currentConfig = null;
        }

        /// <summary>
        /// Used only when dynamicResolution is set, and acts only in Mirror mode. It replaces the
        /// renderer's texture size with one that scales with how large the mirror appears from the
        /// main camera.
        /// </summary>
        private void CalculateMirrorTextureSize()
        {
            if (reflectionType == ReflectionType.Mirror)
            {
                // Calculate the distance between the mirror and the player's head
                float distanceToPlayer = Vector3.Distance(Camera.main.transform.position, transform.position);

                // Easier if we assume a 1.77 aspect (16:9) as mobile VR is targeted for landscape mode
                int textureResolution = XRSettings.eyeTextureHeight == 0 ? Screen.height : XRSettings.eyeTextureHeight;

                // Calculate how many texels in height the mirror surface will have. Note that the mirror image is
                // half as wide as the eye texture, but Screen.width/height is the total width and height of the window.
                // Length of perspective frustum edge
                float distanceInDegree = 360 / (2 * Mathf.PI * distanceToPlayer);

                // View frustum angle from pov of player
                float frustumAngle = (float)(distanceInDegree * textureResolution / Camera.main.fieldOfView);

                mirroredSurfaceRenderer.TextureSize = TextureSizeType.Manual;
                // For example, at 2 units away the first factor is 360 / (2π·2) ≈ 28.65. With a
                // 1440 texel eye texture and a 90° field of view this gives 28.65 × 1440 / 90 ≈
                // 458, and times mirrorQualityScale 1 the manual size is 458. Halving the distance
                // roughly doubles it.
                mirroredSurfaceRenderer.ManualSize = (int)(frustumAngle * mirrorQualityScale);
            }
        }

        public void ShowMirror(string mirrorConfigID, Transform location)
        {
            // The id must match a config, because the lines below use the result directly.
            currentConfig = GetMirrorConfig(mirrorConfigID);

            // The "tv" config also needs a non-null location. Its CameraMirrorLight, if it has
            // one, is kept so HideMirror can turn it off.
            if (mirrorConfigID == "tv")
            {
                currentConfig.renderSurface.gameObject.SetActive(true);
                CameraMirrorLight cmLight = location.gameObject.GetComponent<CameraMirrorLight>();

                if (cmLight)
                {
                    currentMirrorLight = cmLight;
                    cmLight.TurnOn();
                }
            }

            currentConfig.parentObj.SetActive(true);
            PositionMirror(location);
            // Update reads this flag every frame to turn the active renderer on.
            enableReflection = true;

            if (reflectionType == ReflectionType.Camera)
            {
                InitRenderTexture();
            }

            if (dynamicResolution)
            {
                CalculateMirrorTextureSize();
            }

            currentConfig.animator?.Play(MIRROR_SHOW_ANIM);
            AudioController.Instance?.Play(MIRROR_SHOW_SOUND, transform.position);

            // Lip sync of the user avatar runs only while a mirror is shown; HideMirror turns it
            // off again.
            avatarManager.GetUserAvatar().lipSync.lipsyncActive = true;
        }

        public void HideMirror()
        {
            currentConfig.animator.Play("Hide");
            // Disable is invoked by name two seconds later, which leaves time for the hide
            // animation. Renaming Disable would stop this call from reaching it.
            Invoke("Disable", 2f);

            // For the tv config, hides the extra surface and turns off the light recorded by
            // ShowMirror.
            if (currentConfig.id == "tv" && currentConfig != null && currentConfig.renderSurface != null)
            {
                currentConfig.renderSurface.gameObject.SetActive(false);
                currentMirrorLight?.TurnOff();
            }

            avatarManager.GetUserAvatar().lipSync.lipsyncActive = false;
        }

        private void InitRenderTexture()
        {
            if (renderTexture == null)
            {
                renderTexture = new RenderTexture((int)currentConfig.resolution.x, (int)currentConfig.resolution.y, 16, RenderTextureFormat.DefaultHDR);
                renderTexture.wrapMode = TextureWrapMode.Clamp;
                renderTexture.filterMode = FilterMode.Bilinear;
            }

            // Matches by name containment because Unity's per-renderer material instances carry a
            // suffix on their names. Only the first match receives the texture, and the array is
            // then assigned back to the renderer.
            Material[] materials = currentConfig.renderSurface.materials;
            for (int i = 0; i < materials.Length; i++)
            {
                if (materials[i].name.Contains(reflectCameraMaterial.name))
                {
                    materials[i].mainTexture = renderTexture;
                    break;
                }
            }
            currentConfig.renderSurface.materials = materials;
            // The reflection camera now renders into the same texture the surface displays.
            currentConfig.reflectCamera.targetTexture = renderTexture;
        }

        private void PositionMirror(Transform location)
        {
            // With no location, the mirror goes to the user seat's mirrorLocation; failing that,
            // to a scene object named MirrorLocation; failing both, it stays where it is.
            if (!location)
            {
                AvatarSeat userSeat = environmentManager.GetUserSeat();
                if (userSeat && userSeat.mirrorLocation)
                {
                    Vector3 targetPos = userSeat.mirrorLocation.position;
                    // Height follows the player's eyes, 0.2 lower: eyes at 1.6 put the mirror at
                    // 1.4.
                    targetPos.y = playerRigManager.ActiveRig.eyeTarget.position.y - 0.2f;

                    transform.position = targetPos;
                    transform.rotation = userSeat.mirrorLocation.rotation;
                }
                else
                {
                    GameObject mirrorLocation = GameObject.Find("MirrorLocation");

                    if (mirrorLocation)
                    {
                        transform.position = mirrorLocation.transform.position;
                        transform.rotation = mirrorLocation.transform.rotation;
                    }
                }
            }
            else
            {
                transform.position = location.position;

                if (currentConfig.allowMirrorSurfaceRotation)
                {
                    transform.rotation = location.rotation;
                }
            }

            if (playerRigManager)
            {
                Vector3 lookTarget = playerRigManager.ActiveRig.eyeTarget.position;
                // Flattening the target to the mirror's own height limits LookAt to a turn about
                // the vertical axis.
                lookTarget.y = transform.position.y;

                if (currentConfig.allowMirrorSurfaceRotation)
                {
                    transform.LookAt(lookTarget);
                }

                // After LookAt the forward axis points at the player, and the half turn reverses
                // it. With no location, the same turn is applied on top of the seat or
                // MirrorLocation rotation.
                if (!location || currentConfig.allowMirrorSurfaceRotation)
                {
                    transform.Rotate(new Vector3(0, 180, 0));
                }
            }
        }

        public void Disable()
        {
            enableReflection = false;

            if (renderTexture)
            {
                // DiscardContents drops the pixel data but keeps the texture object for the next
                // ShowMirror.
                renderTexture.DiscardContents();
            }

            DisableMirrorObjs();
        }

        public void OnDestroy()
        {
            if (renderTexture)
            {
                // A RenderTexture made with new is not destroyed along with this component, so it
                // is destroyed here.
                DestroyImmediate(renderTexture);
            }
        }

        void Update()
        {
            if (reflectionType == ReflectionType.Mirror && mirroredSurfaceRenderer)
            {
                mirroredSurfaceRenderer.enableMirror = enableReflection;

                if (currentConfig != null)
                {
                    // Zoom from 0 to 1 maps to a plane adjustment from 0 to maxZoomAmount; with
                    // the default of 3, zoom 0.5 gives 1.5. The config's camera is switched off so
                    // only the surface renderer draws.
                    mirroredSurfaceRenderer.planeAdjust = currentConfig.zoom * maxZoomAmount;

                    if (currentConfig.reflectCamera)
                    {
                        currentConfig.reflectCamera.enabled = false;
                    }
                }
            }

            if (reflectionType == ReflectionType.Camera)
            {
                if (currentConfig != null && currentConfig.reflectCamera)
                {
                    currentConfig.reflectCamera.enabled = enableReflection;
                    // Higher zoom narrows the view: zoom 0 gives 60°, 0.5 gives 45° and 1 gives
                    // 30°. The surface renderer is kept off in this mode.
                    currentConfig.reflectCamera.fieldOfView = Mathf.Lerp(60, 30, currentConfig.zoom);

                    if (mirroredSurfaceRenderer)
                    {
                        mirroredSurfaceRenderer.enabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Linear search that returns the first config with an equal id, or logs and returns null.
        /// </summary>
        private MirrorConfig GetMirrorConfig(string id)
        {
            for (int i = 0; i < mirrorConfigs.Count; i++)
            {
                if (mirrorConfigs[i].id == id)
                {
                    return mirrorConfigs[i];
                }
            }

            Debug.LogError("Could not find mirror config with ID: " + id);

            return null;
        }

        private void DisableMirrorObjs()
        {
            for (int i = 0; i < mirrorConfigs.Count; i++)
            {
                // Each config needs parentObj assigned, since it is used here without a check.
                mirrorConfigs[i].parentObj.SetActive(false);
            }
        }
    }
}
