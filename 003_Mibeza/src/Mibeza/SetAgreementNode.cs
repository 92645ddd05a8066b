using Mibeza.Utility;
using UnityEngine;

namespace Mibeza
{
    [CreateNodeMenu("Core/Set Agreement")]
    public class SetAgreementNode : StepNode
    {
        [SerializeField] private bool state;
        [SerializeField, Tooltip("Unique key that identifies this agreement")] private string agreementKey = "";

        public override void OnEnter()
        {
            base.OnEnter();

            var user = Singleton<UserProfileManager>.Instance.userProfile;
            // The user profile is always updated even without a session; only the session state
            // write and the reporting are skipped.
            var currentSession = Singleton<ScenarioManager>.Instance.currentSession; // The session may be null if we launched a single activity

            user.UserSubmitResponseToAgreement(agreementKey, state);
            
            currentSession?.SetState(agreementKey, state ? "true" : "false");
            // Saved before reporting so the agreement is stored even if posting the event fails.
            Singleton<UserProfileManager>.Instance.Save(true); // Also refresh state as we just created a session/set state

            // Only acceptances are reported, and only inside a session.
            if (Singleton<ScenarioManager>.Instance.currentSession != null && state)
                ReportingManager.Handler?.PostEvent(ReportingEvents.Verbs.Accepted, agreementKey, null);
            
            OnExit("exit");
        }
    }
}
