/*
 * Flow-graph step that, on entry, tests one kind of completion chosen by completionType and leaves
 * through trueExit or falseExit. Percentage reads the user's module progression for the current
 * session's scenario and the selected unit, Checkpoint reads one checkpoint's state in the current
 * session, and Pathway asks PathwayProgress about the selected course. Each check calls OnExit
 * itself; a completionType outside the three cases calls none, so the node is left without an
 * exit.
 */
using Mibeza.Content;
using Mibeza.Utility;
using XNode;

namespace Mibeza
{
    [CreateNodeMenu("Flow/Branch/Branch On Completion")]
    public class BranchOnCompletionNode : StepNode
    {
        public enum CompletionType
        {
            Percentage,
            Checkpoint,
            Pathway
        }

        /// <summary>
        /// Threshold for the Percentage check, met at or above it: with the default 100, a
        /// progression of 99.5 takes falseExit and 100 takes trueExit.
        /// </summary>
        public float percentage = 100f;

        [UnityEngine.Tooltip("Branch based on the percentage of the module completed")]
        public CompletionType completionType;
        /// <summary>
        /// Read only by the Checkpoint check.
        /// </summary>
        public string checkpointID;

        [Output]
        public Empty trueExit;
        [Output]
        public Empty falseExit;

        /// <summary>
        /// Must equal the names of the two output fields, since ports are looked up by these
        /// strings.
        /// </summary>
        private const string trueExitPortName = "trueExit";
        private const string falseExitPortName = "falseExit";

        public override void OnEnter()
        {
            base.OnEnter();

            switch (completionType)
            {
                case CompletionType.Percentage:
                    CheckPercentage();
                    break;
                case CompletionType.Checkpoint:
                    CheckCheckpoint();
                    break;
                case CompletionType.Pathway:
                    CheckPathway();
                    break;
                default:
                    break;
            }
        }


        void CheckPathway()
        {
            //A pathway is done when all modules are completed
            var course = UserSessionConfig.GetCourseByID(ContentTracker.selectedCourseID);
            // If no course matches the selected course ID, the pathway counts as not completed and
            // falseExit is taken.
            bool completed = false;
            if (course != null)
            {
                completed = PathwayProgress.IsPathwayCompleted(course, Singleton<UserProfileManager>.Instance.userProfile.ModuleProgression);
            }
            NodePort port = completed ? GetOutputPort(trueExitPortName) : GetOutputPort(falseExitPortName);
            OnExit(port.fieldName);
        }
        //done for unit
        void CheckPercentage()
        {
            NodePort port = Singleton<UserProfileManager>.Instance.userProfile.ModuleProgression.Get(Singleton<ScenarioManager>.Instance.currentSession.scenarioID, ContentTracker.selectedUnitID) >= percentage ? GetOutputPort(trueExitPortName) : GetOutputPort(falseExitPortName);
           OnExit(port.fieldName);
        }
        //done for a module
        void CheckCheckpoint()
        {
            // Only the Complete state takes trueExit; every other state takes falseExit.
            NodePort port = Singleton<ScenarioManager>.Instance.currentSession.GetCheckpointProgressState(checkpointID) == Session.CheckpointProgressState.Complete ? GetOutputPort(trueExitPortName) : GetOutputPort(falseExitPortName);
            OnExit(port.fieldName);

        }
    }
}
