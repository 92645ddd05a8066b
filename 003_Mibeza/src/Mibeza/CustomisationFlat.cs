/*
 * Holds the fields shared by every downloaded customisation and copies them into the current
 * scenario session's state. Derived types add template-specific values and can override
 * MapParamsToState to write more keys.
 */
using System;
using Mibeza.Utility;

namespace Mibeza
{
    /// <summary>
    /// Base type of the customisation data - derived types hold the template specific values.
    /// </summary>
    [Serializable]
    public class CustomisationFlat
    {
        [ReadOnly]
        public string id;
        [ReadOnly]
        public string title;
        [ReadOnly]
        public string description;
        [ReadOnly]
        public string customisationTemplate;

        /// <summary>
        /// Writes four fixed state keys. The ID comes from the argument, not the id field. An
        /// override that does not call this base method leaves these keys unset.
        /// </summary>
        public virtual void MapParamsToState(string customisationID)
        {
            var session = ScenarioManager.Instance.currentSession;
            session.SetState("CUSTOMISATION_ID", customisationID);
            session.SetState("CUSTOMISATION_TEMPLATE", customisationTemplate);
            session.SetState("CUSTOMISATION_TITLE", title);
            session.SetState("CUSTOMISATION_DESCRIPTION", description);
        }
    }
}
