/*
 * Serializable description of one scripted action, such as running a command on a scene target or
 * adding a slide or journal article. Which fields matter depends on triggerType.
 * TriggerManager.InitTrigger reads target and animationID for a script target, slideBankID for the
 * slide bank and journalBankID for the journal bank, and resolves localisationID and section as
 * Mustache templates. Each constructor fills a different subset of fields, and fields it leaves
 * alone keep their initial values.
 */
using System;
using UnityEngine;

namespace Mibeza
{
    [Serializable]
    public class Trigger
    {
        public TriggerType triggerType;
        public string animationID;
        [Tooltip("If you tick this value true, the article will not set focus when added. It means if you click the Journal button on the UI this article won't be open by default. The article will be set as read.")]
        public bool removeFocus;
        public string section;
        public string slideBankID;
        public string journalBankID;
        public float timeCode;
        /// <summary>
        /// target, visual and localisationID start empty and notify starts true. C# runs these
        /// initialisers before any constructor body, so constructors that skip these fields keep
        /// these values.
        /// </summary>
        public string target = "";
        public string visual = "";
        public string localisationID = "";
        [Tooltip("Notifies the user with audio sound and a haptic when article is added.")]
        public bool notify = true;

        public Trigger(string localisationID)
        {
            this.localisationID = localisationID;
        }

        public Trigger(string localisationID, string section, bool notify)
        {
            this.localisationID = localisationID;
            this.section = section;
            this.notify = notify;
        }

        public Trigger(Trigger trigger)
        {
            // Copies every field. InitTrigger resolves templates on such a copy, so the stored
            // trigger keeps its raw text.
            triggerType = trigger.triggerType;
            target = trigger.target;
            visual = trigger.visual;
            localisationID = trigger.localisationID;
            slideBankID = trigger.slideBankID;
            journalBankID = trigger.journalBankID;
            animationID = trigger.animationID;
            notify = trigger.notify;
            removeFocus = trigger.removeFocus;
            section = trigger.section;
            timeCode = trigger.timeCode;
        }

        public Trigger(TriggerType triggerType, string localisationID, bool notify, bool removeFocus, string section, float timeCode)
        {
            this.triggerType = triggerType;
            this.localisationID = localisationID;
            this.notify = notify;
            this.removeFocus = removeFocus;
            this.section = section;
            this.timeCode = timeCode;
        }

        public Trigger(TriggerType triggerType, string id)
        {
            this.triggerType = triggerType;
            // A SlideBank type stores the id as slideBankID; any other type stores it as
            // journalBankID.
            if (triggerType == TriggerType.SlideBank)
            {
                slideBankID = id;
            }
            else
            {
                journalBankID = id;
            }
        }

        public Trigger(TriggerType triggerType, string target, string visual, string localisationID, string animationID, float timeCode)
        {
            this.triggerType = triggerType;
            this.localisationID = localisationID;
            this.target = target;
            this.visual = visual;
            this.animationID = animationID;
            this.timeCode = timeCode;
        }

        public Trigger(TriggerType triggerType, string target, string animationID, float timeCode)
        {
            this.triggerType = triggerType;
            this.target = target;
            this.animationID = animationID;
            this.timeCode = timeCode;
        }
    }
}
