/*
 * Lets other code set the body weight of the LookAtIK solver on this object. The component is
 * fetched in Awake, or on first call if Awake has not run.
 */
using RootMotion.FinalIK;
using UnityEngine;

namespace Mibeza.Avatars
{
    [RequireComponent(typeof(LookAtIK))]
    public class IkParametersUpdater : MonoBehaviour
    {
        private LookAtIK ik;
        
        private void Init()
        {
            ik = GetComponent<LookAtIK>();
        }

        private void Awake()
        {
            Init();
        }

        public void UpdateIkSolverBodyWeight(float bodyWeight)
        {
            if (ik == null)
                Init();
            
            ik.solver.bodyWeight = bodyWeight;
        }
    }
}
