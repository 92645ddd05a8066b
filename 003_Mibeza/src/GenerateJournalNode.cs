/*
 * Creates journal entries from localised templates when entered, and stores the filled-in text in
 * session state. For each configured section, it takes the next section number from a session
 * counter and fills the section's state text with Mustache values drawn from all states. It stores
 * that text under generatedSection_N_section, then builds one journal trigger per template and
 * hands each to PDAManager. PrepareTriggerData takes a separate journal counter, fills the
 * template's header and text, and stores them under the journal ID. The session is saved once
 * after all sections, and the node then exits at once.
 */
using System;
using Mibeza;
using Mibeza.Utility;
using UnityEngine;
using UnityEngine.Serialization;
using XNode;

[CreateNodeMenu("Common/Generate Journal")]
public class GenerateJournalNode : StepNode
{
    /// <summary>
    /// Pairs a template localisation key with the notify and focus flags for one generated journal.
    /// </summary>
    [Serializable]
    private class TriggerStructureData
    {
        //All individual  trigger information
        public JournalTriggerData triggerData;
        public LocalisationID template;
    }

    [Serializable]
    private class JournalTriggerData
    {
        //Individual notify and focus bools
        public bool notify;
        public bool removeFocus;
    }

    /// <summary>
    /// One generated section: the state holding its text, plus the journals created under it.
    /// </summary>
    [Serializable]
    private class SectionTriggerData
    {
        public string sectionState;
        public TriggerStructureData[] triggersStructure;
    }

    [SerializeField] private SectionTriggerData[] sections;

    public override void OnEnter()
    {
        base.OnEnter();

        foreach (var section in sections)
        {
            // The counter is incremented before it is used and lives in the session, so if it was
            // 2, this section becomes generatedSection_3, and numbering continues across runs.
            ScenarioManager.Instance.currentSession.generatedJournalsSectionsCount++;

            string sectionName = $"generatedSection_{ScenarioManager.Instance.currentSession.generatedJournalsSectionsCount}";
            string sectionSubstituted =
                Mustache.Replace(
                    ScenarioManager.Instance.currentSession.GetState(section.sectionState),
                    ScenarioManager.Instance.currentSession.GetStates());

            ScenarioManager.Instance.currentSession.SetState($"{sectionName}_section",
                sectionSubstituted);

            // sectionName is passed as each trigger's section ID, which links the journal to the
            // section state written just above.
            foreach (TriggerStructureData structureData in section.triggersStructure)
            {
                PDAManager.AddJournalArticle(
                    PrepareTriggerData(structureData, sectionName));
            }
        }

        ScenarioManager.Instance.SaveCurrentSessionToLocalStorage();

        OnExit();
    }

    private JournalBank.JournalTrigger PrepareTriggerData(TriggerStructureData structureData, string sectionID)
    {
        // Each trigger gets a fresh ID; for example, counter 4 becomes generatedJournal_5, which
        // serves as its localisation key and as the prefix of its header and text states.
        ScenarioManager.Instance.currentSession.generatedJournalsCount++;
        string internalJournalID =
            $"generatedJournal_{ScenarioManager.Instance.currentSession.generatedJournalsCount}";

        //Create the trigger itself
        JournalBank.JournalTrigger newTrigger = new JournalBank.JournalTrigger(internalJournalID,
            new LocalisationID(internalJournalID),
            sectionID, structureData.triggerData.notify, structureData.triggerData.removeFocus);

        //Header
        string headerText = Localisation.GetText(structureData.template.key + "/header");
        // The template text is read from the key plus /header, and its placeholders are filled
        // from the current states before it is stored.
        headerText = Mustache.Replace(headerText, ScenarioManager.Instance.currentSession.GetStates());
        ScenarioManager.Instance.currentSession.SetState($"{internalJournalID}/header", headerText);

        //Content
        string contentText = Localisation.GetText(structureData.template.key + "/text");
        contentText = Mustache.Replace(contentText, ScenarioManager.Instance.currentSession.GetStates());
        ScenarioManager.Instance.currentSession.SetState($"{internalJournalID}/text", contentText);

        return newTrigger;
    }
}
