using System;
using System.Collections.Generic;
using Mibeza.Avatars;

//Request body for PUT/POST submissions
[Serializable]
public class SubmissionRequestBody
{
    /// <summary>
    /// Submissions are always created with visible set to false by ReportManager.
    /// </summary>
    public bool visible;
    public string contentId;
    public string assignmentId;
    public string unitId;
    public string customisationId;
    public Metrics metrics;
    public string endUserId;
    public Dictionary<string, object> meta;
    public string chatId;
    public string classId;       // VELVORO - assignmentV2, sent from our front-end
    public AvatarManager.SimpleAvatarInfo userInfo; // VELVORO - assignmentV2, sent from our front-end
}
