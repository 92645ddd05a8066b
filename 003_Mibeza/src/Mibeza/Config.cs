/*
 * Pairs a full privacy and service configuration with an overrides record that mirrors only its
 * four privacy flags. The two CopyFrom methods move those four flags in either direction and leave
 * endpoints, keys and allowUserOverride untouched.
 */
using Mibeza;

namespace Mibeza
{
    public class Config
    {
        public bool appAnalytics = true;
        public bool voiceRecognition = true;
        public bool learnerDataCollection = true;
        public bool sharedDevice = true;
        public bool allowUserOverride = true;

        public string speech2TextServiceEndpoint = "";
        public string speech2TextServiceAPIKey = "";

        public string lmsEndpoint = "";

        public void CopyFrom(ConfigOverrides copy)
        {
            appAnalytics = copy.appAnalytics;
            voiceRecognition = copy.voiceRecognition;
            learnerDataCollection = copy.learnerDataCollection;
            sharedDevice = copy.sharedDevice;
        }
    }

    public class ConfigOverrides
    {
        /// <summary>
        /// Fields default to false until CopyFrom fills them, unlike Config, whose flags start
        /// true.
        /// </summary>
        public bool appAnalytics;
        public bool voiceRecognition;
        public bool learnerDataCollection;
        public bool sharedDevice;

        public void CopyFrom(Config config)
        {
            appAnalytics = config.appAnalytics;
            voiceRecognition = config.voiceRecognition;
            learnerDataCollection = config.learnerDataCollection;
            sharedDevice = config.sharedDevice;
        }
    }
}
