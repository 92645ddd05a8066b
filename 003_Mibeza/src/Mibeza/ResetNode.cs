using Mibeza.Content;
using Mibeza.Utility;
using UnityEngine;
using UnityEngine.SceneManagement;
using XNode;

namespace Mibeza
{
    [CreateNodeMenu("Flow/Reset App")]
    [Node.NodeTint("#658DA6")]
    public class ResetNode : StepNode
    {
        [SerializeField] private bool quitApp;
        [Output]
        public Empty courseOverview;
        public override void OnEnter()
        {
            base.OnEnter();

            // The session is unloaded before any branch, so every path below starts with no
            // current session.
            Singleton<ScenarioManager>.Instance.UnloadCurrentSession();

            // If were loading the course overview, pass back into the content unit to open it.
            if (ContentTracker.openCourseOverview)
            {
                // Leaves through the "courseOverview" port and returns, so the quit-or-restart
                // choice is never reached.
                ApplicationExtensions.StopUnitPlay();
                OnExit("courseOverview");
                return;
            }

            // Besides this we either either quit or restart.
            if (quitApp) {
                ApplicationExtensions.Quit();
            } else {
                ApplicationLauncher.RestartApp();
            }
        }
    }
}
