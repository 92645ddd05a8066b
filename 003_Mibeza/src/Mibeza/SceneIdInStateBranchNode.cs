/*
 * Branch node that compares the session's sceneID state with environmentID and leaves through
 * trueExit when they are equal, otherwise through falseExit. SetValues is virtual, so subclasses
 * can supply other strings.
 */
using System;
using Mibeza.Utility;
using UnityEngine;
using XNode;

namespace Mibeza
{
    [CreateNodeMenu("Flow/Branch/Branch on SceneID in State")]
    [NodeTint("#2e1944")]
    [NodeWidth(320)]
    public class SceneIdInStateBranchNode : StepNode
    {
        [Output]
        public Empty trueExit;
        [Output]
        public Empty falseExit;

        [ReadOnly] [SerializeField] protected string key = "sceneID";
        [SerializeField, Tooltip("This will be compared to sceneID state key")]
        protected string environmentID;

        protected bool SimpleEvaluation()
        {
            SetValues(out var compareValue, out var valueState);
            return valueState == compareValue;
        }

        protected virtual void SetValues(out string compareValue, out string valueState)
        {
            compareValue = Singleton<ScenarioManager>.Instance.currentSession.GetState("sceneID");
            // environmentID may hold placeholders that are filled from the current session states
            // before the exact string comparison.
            valueState = Mustache.Replace(environmentID,
                Singleton<ScenarioManager>.Instance.currentSession.GetStates());
        }

        public override void OnEnter()
        {
            base.OnEnter();
            NodePort exit = SimpleEvaluation() ? GetOutputPort("trueExit") : GetOutputPort("falseExit");
            OnExit(exit.fieldName);
        }
    }
}
