/*
 * Flow-graph step that, on entry, checks the current user's profile against one agreement key and
 * leaves through trueExit or falseExit.
 */
using Mibeza.Utility;
using XNode;

namespace Mibeza
{
    [CreateNodeMenu("Flow/Branch/Branch On Agreement")]
    public class BranchOnAgreementNode : StepNode
    {
        public enum Condition
        {
            UserHasAgreedTo,
            UserHasSubmittedResponseToAgreement
        }

        [Output]
        public Empty trueExit;
        [Output]
        public Empty falseExit;

        [UnityEngine.Tooltip("Unique key that identifies this agreement")]
        [UnityEngine.SerializeField]
        private string agreementKey = "";

        /// <summary>
        /// Selects which profile check OnEnter runs; both checks use agreementKey.
        /// </summary>
        [UnityEngine.SerializeField]
        private Condition condition = Condition.UserHasAgreedTo;


        public override void OnEnter()
        {
            base.OnEnter();

            // Requires UserProfileManager's userProfile to be set before the node is entered,
            // since both checks call methods on it.
            var profile = Singleton<UserProfileManager>.Instance.userProfile;
            NodePort port = null;

            bool conditionValue;
            switch (condition){
                case Condition.UserHasAgreedTo:
                    conditionValue = profile.UserHasAgreedTo(agreementKey);
                    break;
                case Condition.UserHasSubmittedResponseToAgreement:
                    conditionValue = profile.UserHasSubmittedResponseToAgreement(agreementKey);
                    break;
                // An enum value outside the two listed cases takes the false exit.
                default:
                    conditionValue = false;
                    break;
            }

            // These strings must match the field names trueExit and falseExit, so renaming a field
            // also means changing them here.
            if (conditionValue)
                port = GetOutputPort("trueExit");
            else
                port = GetOutputPort("falseExit");

            OnExit(port.fieldName);
        }
    }
}
