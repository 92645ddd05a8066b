/*
 * Reads the state keys registered under an ID in an activity events bank and pairs each key with
 * its current session value. It then posts them all as one JSON "Scored" activity event and exits
 * straight away.
 */
using Mibeza.Utility;
using Newtonsoft.Json;
using System.Collections.Generic;
using XNode;

namespace Mibeza
{
    [CreateNodeMenu("Flow/Post Activity Score Events Node")]
    public class PostActivityScoreEventNode : StepNode
    {
        public ActivityEventsBank activityEventsBank;
        public string activityEventsID;

        public override void OnEnter()
        {
            base.OnEnter();

            var rawEventPayloads = activityEventsBank.GetPayload(activityEventsID);

            List<ReportingEvents.ActivityResult> results = new();
            foreach (var state in rawEventPayloads.states)
            {
                var stateData = Singleton<ScenarioManager>.Instance.currentSession.GetState(state);
                
                results.Add(new(state, stateData));
            }

            ReportingEvents.ActivityEvent activityEvent = new()
            {
                scoreType = "activity",
                results = results.ToArray()
            };

            // The null-conditional means no event is sent and no error is raised when there is no
            // reporting handler; the node still exits.
            ReportingManager.Handler?.PostEvent(ReportingEvents.Verbs.Scored, activityEventsID, JsonConvert.SerializeObject(activityEvent));
            
            OnExit();
        }
    }
}
