/*
 * At start, turns off the serialized curved UI input module when the VR feature is off, and leaves
 * it as it is otherwise.
 */
using Mibeza;
using UnityEngine;

public class MibezaEventHandler : MonoBehaviour
{
    [SerializeField]
    private CurvedUIInputModule curvedInputModule;
    private void Start()
    {
        if (!AppSettings.Features.VR)
        {
            curvedInputModule.enabled = false;
        }
    }
}
