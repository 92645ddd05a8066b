using System;
using System.Collections.Generic;

namespace Mibeza
{
    /// <summary>
    /// Top level summary of a customisation as returned by the customisations list request.
    /// </summary>
    [Serializable]
    public class CustomisationDigest
    {
        public string id;
        public Dictionary<string, string> title;
        public string description;
        public User createdBy;
        public string visibility;
        /// <summary>
        /// Compared against the app's integer bundle version.
        /// </summary>
        public int minimumAppBundleVersion;

        public string Title()
        {
            // The title is keyed by locale and resolved at call time.
            return Localisation.GetLocalised(title);
        }

        public string Description()
        {
            return description;
        }

        public struct User
        {
            public string id;
            public string displayName;
        }
    }
}
