/*
 * Initialises each listed trigger through the trigger manager in array order, then exits
 * immediately.
 */
using XNode;

namespace Mibeza
{
    [CreateNodeMenu("Common/Trigger")]
    public class TriggerNode : StepNode
    {
        public Trigger[] triggers;

        public override void OnEnter()
        {
            base.OnEnter();

            for (int i = 0; i < triggers.Length; i++)
            {
                TriggerManager.InitTrigger(triggers[i]);
            }

            OnExit();
        }
    }
}
