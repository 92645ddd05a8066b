using UnityEngine;

namespace Mibeza.Avatars
{
    /// <summary>
    /// Base for avatar behaviour components. GPVoiceButtonHandler names it; nothing uses members
    /// of it, so it has none.
    /// </summary>
    public class Behaviour : MonoBehaviour
    {
    }
}
