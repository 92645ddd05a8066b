/*
 * Privacy defaults for a deployment: every flag starts enabled, and the usage mode starts as
 * personal.
 */
using System;

namespace Mibeza.Utility
{
    [Serializable]
    public class Privacy
    {
        public bool appAnalytics = true;
        public bool voiceRecognition = true;
        public bool learnerDataCollection = true;
        public bool sharedDevice = true;
        public bool allowUserOverride = true;
        public string usageMode = "personal";
    }
}
