using UnityEngine;
using Mibeza.Audio;

/// <summary>
/// This class contains methods to enable and disable the correct set of audio sources/listeners based on whether we should be spatializing or not. It is up to content
/// designers to ensure the correct set of sources and listeners for the desired scanario are contained within the 'nonSpatializedAudioParent' object instead.
/// </summary>
public class AudioSpatializationSwitcher : MonoBehaviour
{
    /// <summary>
    /// Disabled if PC content
    /// </summary>
    [SerializeField] private GameObject spatializedAudioParent;
    /// <summary>
    /// Disabled if VR content
    /// </summary>
    [SerializeField] private GameObject nonSpatializedAudioParent;
    // Start is called before the first frame update
    void Start()
    {
        //We check if the DearVR manager exists - this is a safety for in-editor testing to ensure we can request PC audio when a DearVR manager is present!
        var dearVRManager = FindObjectOfType<DearVR.DearVRManager>();
        // Spatialization needs both the setting and a dearVR manager in the scene. Otherwise the
        // non-spatialized set is used.
        var platformWantsSpatialization = AudioSpatialization.Enabled && dearVRManager;
        // Unity objects are not truly null when destroyed, so ?. only skips unassigned fields.
        spatializedAudioParent?.SetActive(platformWantsSpatialization);
        nonSpatializedAudioParent?.SetActive(!platformWantsSpatialization);
    }
}
