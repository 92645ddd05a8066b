/*
 * Builds the journal demo unit. The graph runs in a fixed order: Start, then a TriggerNode that
 * fires two journal-bank entries, then an exercise, then a GenerateJournalNode, then a second
 * exercise, then End. The trigger IDs must match the IDs of the bank's journal triggers.
 * GenerateJournalNode's section data is built by reflection, because its element types are nested
 * non-public types of that node.
 */
using System.Collections.Generic;
using Mibeza.Utility;
using UnityEngine;

namespace Mibeza.Startup
{
    public static partial class DemoContent
    {
        /// <summary>
        /// Articles arrive in the journal: two meeting tips from the journal bank's triggers, then
        /// the notes that GenerateJournalNode writes from the session's state; between them the
        /// user opens the journal from the menu.
        /// </summary>
        static Scenario JournalDemo()
        {
            // The state value "notesSection" is the one that the section built in Notes names as
            // its title state.
            var scenario = NewScenario(out var graph, new SerializableKeyValuePair("notesSection", "Your notes"), new SerializableKeyValuePair("topic", "the quarterly plan"));
            scenario.journalAvailable = true;
            scenario.journalBank = ScriptableObject.CreateInstance<JournalBank>();
            scenario.journalBank.journalTriggers = new List<JournalBank.JournalTrigger>
            {
                Article("agenda", "demo-journal/tips"),
                Article("time", "demo-journal/tips"),
            };
            var tips = Node<TriggerNode>(graph, "Tips");
            // These IDs must equal the IDs passed to Article above, for example "agenda" and
            // "time".
            tips.triggers = new[] { JournalTrigger("agenda"), JournalTrigger("time") };
            var read = Exercise(graph, "ReadTips", "demo-journal/read");
            var notes = Node<GenerateJournalNode>(graph, "Notes");
            Views.Set(notes, "sections", Notes());
            var readNotes = Exercise(graph, "ReadNotes", "demo-journal/notes");

            Link(Node<StartNode>(graph, "Start"), "exit", tips);
            Link(tips, "exit", read);
            Link(read, "buttons 0", notes);
            Link(notes, "exit", readNotes);
            Link(readNotes, "buttons 0", End(graph));
            return scenario;
        }

        static JournalBank.JournalTrigger Article(string id, string section)
        {
            // The article's localisation ID is the prefix plus its ID. For example, "agenda"
            // becomes "demo-journal/agenda".
            return new JournalBank.JournalTrigger(id, new LocalisationID("demo-journal/" + id), section, true, false);
        }

        static Trigger JournalTrigger(string id)
        {
            return new Trigger("") { triggerType = TriggerType.JournalBank, journalBankID = id };
        }

        /// <summary>
        /// GenerateJournalNode's data: a section titled by the state notesSection, with one
        /// article from the template demo-journal/note.
        /// </summary>
        static System.Array Notes()
        {
            var type = typeof(GenerateJournalNode);
            // If any of these nested names no longer matches, GetNestedType returns null, and
            // Activator.CreateInstance throws ArgumentNullException.
            var sectionType = type.GetNestedType("SectionTriggerData", System.Reflection.BindingFlags.NonPublic);
            var structureType = type.GetNestedType("TriggerStructureData", System.Reflection.BindingFlags.NonPublic);
            var triggerType = type.GetNestedType("JournalTriggerData", System.Reflection.BindingFlags.NonPublic);
            var trigger = System.Activator.CreateInstance(triggerType);
            Views.Set(trigger, "notify", true);
            var structure = System.Activator.CreateInstance(structureType);
            Views.Set(structure, "triggerData", trigger);
            Views.Set(structure, "template", new LocalisationID("demo-journal/note"));
            // Array.CreateInstance gives an array of the exact nested element type, so it can be
            // assigned to the node's typed field. A plain object array could not be.
            var structures = System.Array.CreateInstance(structureType, 1);
            structures.SetValue(structure, 0);
            var section = System.Activator.CreateInstance(sectionType);
            Views.Set(section, "sectionState", "notesSection");
            Views.Set(section, "triggersStructure", structures);
            var sections = System.Array.CreateInstance(sectionType, 1);
            sections.SetValue(section, 0);
            // The return type is System.Array because the element type cannot be named from
            // outside GenerateJournalNode.
            return sections;
        }
    }
}
