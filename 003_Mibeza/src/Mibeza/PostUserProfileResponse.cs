using System;

namespace Mibeza
{
    /// <summary>
    /// Reply to posting the user profile (PostUserProfileRequest); only its success is used.
    /// </summary>
    [Serializable]
    public struct PostUserProfileResponse
    {
    }
}
