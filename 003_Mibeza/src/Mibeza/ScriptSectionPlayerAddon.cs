/*
 * Empty MonoBehaviour; adding it to a GameObject adds no behaviour.
 */
using UnityEngine;

namespace Mibeza
{
    public class ScriptSectionPlayerAddon : MonoBehaviour
    {
    }
}
