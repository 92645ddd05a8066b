/*
 * MonoBehaviour with two Inspector-assigned GameObject references and no methods that use them.
 */
using UnityEngine;

namespace Mibeza
{
    public class AnimationEditorModeSwitcher : MonoBehaviour
    {
        [SerializeField] private GameObject setupObject;
        [SerializeField] private GameObject scriptAnimationEditorObject;
    }
}
