// Stand-in for the dearVR spatial audio plug-in: keeps its settings, processes no audio.
using UnityEngine;

namespace DearVR
{
    public class DearVRSerializedReverb
    {
        public int roomIndex;
        public float send;
    }

    public class DearVRManager : MonoBehaviour
    {
    }

    public class DearVRSource : MonoBehaviour
    {
        public enum RoomList
        {
            Unknown
        }

        public RoomList RoomPreset { get; set; }
        public bool InternalReverb { get; set; } = true;
        public float GainLevel { get; set; }

        public void SetReverbSends(DearVRSerializedReverb[] sends)
        {
        }
    }
}

namespace DearVRScripts
{
    // Only imported (using static) by the program; nothing from it is called.
    public class DearVR_PulsaiObjectPlacement : MonoBehaviour
    {
    }
}
