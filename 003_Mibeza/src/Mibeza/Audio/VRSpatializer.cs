/*
 * Routes an AudioSource to a mixer group. When spatialization is enabled and a DearVRManager
 * exists, it also adds a DearVRSource whose reverb send follows the room type in the scene's
 * AudioEnvironmentSettings. Start does the setup, and location-change events from
 * EnvironmentManager rerun the reverb step.
 */
using Mibeza.Audio;
using Mibeza.Utility;
using DearVR;
using UnityEngine;

namespace Mibeza.Audio
{
    [RequireComponent(typeof(AudioSource))]
    public class VRSpatializer : MonoBehaviour
    {
        public Mixer.Group group = Mixer.Group.Voices;

        /// <summary>
        /// OnEnable runs before Start, so a location change can arrive before the DearVRSource is
        /// added. In that case SetReverbForEnvironment returns without effect.
        /// </summary>
        public void OnEnable()
        {
            if (EnvironmentManager.Instance)
            {
                EnvironmentManager.Instance.OnLocationChange += this.SetReverbForEnvironment;
            }
        }

        public void OnDisable()
        {
            if (EnvironmentManager.Instance)
            {
                EnvironmentManager.Instance.OnLocationChange -= this.SetReverbForEnvironment;
            }
        }

        private int RoomTypeToReverbSendBusIndex(AudioEnvironmentSettings.RoomType rt)
        {
            switch (rt)
            {
                case AudioEnvironmentSettings.RoomType.Large:
                    return 2;
                default:
                    return 1;
            }
        }

        public void SetReverbForEnvironment()
        {
            if (!AudioSpatialization.Enabled)
            {
                return;
            }

            DearVRSource source = GetComponent<DearVRSource>();
            if (!source)
            {
                return;
            }

            // Without an AudioEnvironmentSettings in the scene the send goes to bus 1, the same as
            // any room type other than Large.
            int index = 1;
            AudioEnvironmentSettings environmentSettings = FindObjectOfType<AudioEnvironmentSettings>();
            if (environmentSettings)
            {
                index = RoomTypeToReverbSendBusIndex(environmentSettings.Type);
            }

            source.SetReverbSends(new DearVRSerializedReverb[]
            {
                new DearVRSerializedReverb()
                {
                    roomIndex = index,
                    send = 0.0f,
                }
            });
        }

        void Start()
        {
            AudioController ac = AudioController.Instance;
            DearVRManager dvrMan = FindObjectOfType<DearVRManager>();
            AudioSource audioSrc = GetComponent<AudioSource>();

            // The mixer group is set whenever an AudioController exists, even with spatialization
            // off. Spatialize is true only with both a DearVRManager and spatialization enabled.
            if (ac)
            {
                audioSrc.outputAudioMixerGroup = AudioController.Instance.mixer.GetAudioMixerGroup(group);
                audioSrc.spatialize = dvrMan && AudioSpatialization.Enabled;
            }

            if (!AudioSpatialization.Enabled || !dvrMan) return;


            DearVR.DearVRSource dvrSrc = gameObject.AddComponent<DearVR.DearVRSource>();
            dvrSrc.RoomPreset = DearVRSource.RoomList.Unknown;
            dvrSrc.InternalReverb = false;
            if (this.group == Mixer.Group.Voices)
                dvrSrc.GainLevel = 9.0f; // increase Dear VR volume for voices
            dvrSrc.enabled = true;

            SetReverbForEnvironment();
        }
    }
}
