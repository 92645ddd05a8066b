using UnityEngine;

namespace Mibeza.Avatars
{
    /// <summary>
    /// Scene component for the audience of LOD avatars. PlayAudienceAnimationNode names it, but
    /// the audience is driven through the LODAvatars themselves, so it has no members of its own.
    /// </summary>
    public class AudienceManager : MonoBehaviour
    {
    }
}
