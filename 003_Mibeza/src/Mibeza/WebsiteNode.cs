/*
 * Graph node that opens websiteLink with Application.OpenURL, then leaves through its "exit"
 * output without waiting.
 */
using UnityEngine;
using XNode;

namespace Mibeza
{
    [CreateNodeMenu("Core/Open Web Page")]
    public class WebsiteNode : StepNode
    {
        [SerializeField]
        private string websiteLink;

        public override void OnEnter()
        {
            base.OnEnter();

            Application.OpenURL(websiteLink);
            OnExit("exit");
        }
    }
}
