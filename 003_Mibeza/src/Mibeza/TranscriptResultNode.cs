/*
 * Builds a chat transcript result in result storage over several node visits. Create stores an
 * empty chat result under a resolved ID. Add appends a speaker and text pair read from two session
 * states. SendEvent posts the stored result as JSON to the reporting handler. The ID is resolved
 * through mustache placeholders on every entry, and every mode exits straight away.
 */
using Mibeza.Utility;
using Newtonsoft.Json;
using UnityEngine;
using XNode;

namespace Mibeza
{
    // TranscriptResult is an attempt to bulk up our data for the conversational transcripts storage
    // This may be extended to be more generic data types.
    
    [CreateNodeMenu("Analysis/Data/TranscriptResultNode")]
    [Node.NodeTint("#A83232")]
    [Node.NodeWidth(300)]
    public class TranscriptResultNode : StepNode
    {
        public enum NodeProcess
        {
            Create,
            Add,
            SendEvent
        }

        [SerializeField, Tooltip("Can be a string e.g. 'intervention' or a moustached state {{interventionState}}.")] private string id;
        [SerializeField] private NodeProcess nodeProcess;
        [SerializeField] private string speakerState;
        [SerializeField] private string transcriptState;

        public override void OnEnter()
        {
            base.OnEnter();
            
            var processedID = Mustache.Replace(id, Singleton<ScenarioManager>.Instance.currentSession.GetStates());

            switch (nodeProcess)
            {
                case NodeProcess.Create:
                    ResultStorage.AddResult(new ChatResult(processedID, Result.Type.chat));
                    break;
                case NodeProcess.Add:
                    // If no result exists under the ID, or it is not a ChatResult, nothing is
                    // added, so a Create step for that ID must run first.
                    if (ResultStorage.GetResultById(processedID) is ChatResult tt)
                    {
                        TranscriptPart part = new(
                            Singleton<ScenarioManager>.Instance.currentSession.GetState(speakerState),
                            Singleton<ScenarioManager>.Instance.currentSession.GetState(transcriptState));

                        tt.chat.Add(part);
                        ResultStorage.UpdateResult(tt);
                    }

                    break;
                case NodeProcess.SendEvent:
                    if (ResultStorage.GetResultById(processedID) is ChatResult result)
                    {
                        // The event is named after the result's type and carries the session's
                        // CUSTOMISATION_ID state.
                        var customisationID = Singleton<ScenarioManager>
                            .Instance.currentSession.GetState("CUSTOMISATION_ID");

                        ReportingManager
                            .Handler?.PostEvent(ReportingEvents.Verbs.Posted,
                            result.type.ToString(),
                            JsonConvert.SerializeObject(result),
                            customisationID);
                    }
                    break;
            }
            
            OnExit();
        }
    }
}
