// Stand-in for RootMotion's Final IK (VRIK, LookAtIK, rotation limits): keeps targets and weights, solves nothing.
using UnityEngine;

namespace RootMotion.FinalIK
{
    public class IKSolver
    {
        public delegate void UpdateDelegate();

        public Vector3 IKPosition;
        public float IKPositionWeight = 1f;

        // Raised after each solver update.
        public UpdateDelegate OnPostUpdate;

        public void Update()
        {
            // The callback is raised although no bone has moved, so code hooked to it sees the
            // pose the animation left; Final IK raises it after solving.
            OnPostUpdate?.Invoke();
        }
    }

    public abstract class IK : MonoBehaviour
    {
        public abstract IKSolver GetIKSolver();

        // Stops the component updating by itself; the solver can still be updated by hand.
        public void Disable()
        {
            enabled = false;
        }

        void LateUpdate()
        {
            GetIKSolver().Update();
        }
    }

    public class IKSolverVR : IKSolver
    {
        public class Spine
        {
            public Transform headTarget;
            public Transform pelvisTarget;
            public float pelvisPositionWeight;
            public float pelvisRotationWeight;
            public float minHeadHeight = 0.8f;
            public float maxRootAngle = 25f;
        }

        public class Arm
        {
            public Transform target;
            public Transform bendGoal;
            public float positionWeight = 1f;
            public float bendGoalWeight;
            public float shoulderTwistWeight = 1f;
        }

        public class Leg
        {
            public Transform target;
            public Transform bendGoal;
            public float positionWeight;
            public float rotationWeight;
            public float bendGoalWeight;
            public float bendToTargetWeight = 0.5f;
            public float swivelOffset;
        }

        public Spine spine = new Spine();
        public Arm leftArm = new Arm();
        public Arm rightArm = new Arm();
        public Leg leftLeg = new Leg();
        public Leg rightLeg = new Leg();
    }

    public class VRIK : IK
    {
        [System.Serializable]
        public class References
        {
            public Transform root;
            public Transform pelvis;
            public Transform head;
            public Transform leftUpperArm;
            public Transform leftForearm;
            public Transform leftHand;
            public Transform rightUpperArm;
            public Transform rightForearm;
            public Transform rightHand;
        }

        public References references = new References();
        public IKSolverVR solver = new IKSolverVR();

        public override IKSolver GetIKSolver()
        {
            return solver;
        }
    }

    public class IKSolverLookAt : IKSolver
    {
        public Transform target;
        public float bodyWeight = 0.5f;

        public void SetLookAtWeight(float weight)
        {
            IKPositionWeight = Mathf.Clamp01(weight);
        }
    }

    public class LookAtIK : IK
    {
        public IKSolverLookAt solver = new IKSolverLookAt();

        public override IKSolver GetIKSolver()
        {
            return solver;
        }
    }

    public class RotationLimitSpline : MonoBehaviour
    {
        public Vector3 axis = Vector3.forward;
        public float twistLimit = 180f;
        public AnimationCurve spline = new AnimationCurve();

        public void SetSpline(Keyframe[] keyframes)
        {
            spline.keys = keyframes;
        }

        // Would clamp the bone's rotation to the spline; does nothing here.
        public void Apply()
        {
        }
    }
}
