/*
 * Adds spline rotation limits to both VRIK hand bones and applies them after each VRIK solve. The
 * limit components are made on the first EnableRotationLimits call and left disabled, so they act
 * only when AfterVRIK applies them from the solver's OnPostUpdate event. Enable and Disable only
 * add and remove that handler.
 */
using RootMotion.FinalIK;
using UnityEngine;

public class VRIKWristRotationLimits : MonoBehaviour{
    public VRIK ik;
    public RotationLimitSpline[] wristRotationLimits;

    private void Init(){
        // Needs a VRIK, assigned or on this object, with both hand references set, or the setup
        // below fails.
        if(ik==null) ik = GetComponent<VRIK>();

        SetupRotationLimits();
    }

    private void SetupRotationLimits(){
        // Each call adds new components, so setup must run only once; EnableRotationLimits guards
        // this by checking wristRotationLimits for being unset or empty.
        RotationLimitSpline leftRotLimit = ik.references.leftHand.gameObject.AddComponent<RotationLimitSpline>();
        leftRotLimit.axis = new Vector3(0f,1f,1f);
        leftRotLimit.twistLimit = 80f;
        leftRotLimit.SetSpline(defaultHandLimits);
        // Loop wrap repeats the spline's curve outside its keyframe range.
        leftRotLimit.spline.preWrapMode = WrapMode.Loop;
        leftRotLimit.spline.postWrapMode = WrapMode.Loop;

        RotationLimitSpline rightRotLimit = ik.references.rightHand.gameObject.AddComponent<RotationLimitSpline>();
        rightRotLimit.axis = new Vector3(0f,1f,1f);
        rightRotLimit.twistLimit = 80f;
        rightRotLimit.SetSpline(defaultHandLimits);
        rightRotLimit.spline.preWrapMode = WrapMode.Loop;
        rightRotLimit.spline.postWrapMode = WrapMode.Loop;

        wristRotationLimits = new RotationLimitSpline[]{leftRotLimit,rightRotLimit};

        //Disable limits for default
        foreach (var limit in wristRotationLimits){
            limit.enabled = false;
        }

    }

    private static Keyframe[] defaultHandLimits {
        get {
            // Builds a new five-key array on every read.
            Keyframe[] keyframes = new Keyframe[5];
            keyframes[0].time = 450f;
            keyframes[0].value = 50f;
            keyframes[0].inTangent = 0.01f;
            keyframes[0].outTangent = 0.01f;
            keyframes[1].time = 540f;
            keyframes[1].value = 115.0f;
            keyframes[1].inTangent = 1;
            keyframes[1].outTangent = 1;
            keyframes[2].time = 630f;
            keyframes[2].value = 50f;
            keyframes[2].inTangent = 0.01f;
            keyframes[2].outTangent = 0.01f;
            keyframes[3].time = 720f;
            keyframes[3].value = 45f;
            keyframes[3].inTangent = 0.01f;
            keyframes[3].outTangent = 0.01f;
              keyframes[4].time = 810f;
            keyframes[4].value = 50f;
            keyframes[4].inTangent = 0.01f;
            keyframes[4].outTangent = 0.01f;
            return keyframes;
        }
    }


    //Applying the wrist rotation limits after VRIK has updated
    private void AfterVRIK(){
        // Running after the solver lets the limits correct the wrist rotations VRIK has just
        // written.
        foreach (var limit in wristRotationLimits){
            limit.Apply();
        }
    }

    public void EnableRotationLimits(){
        if(wristRotationLimits==null || wristRotationLimits.Length==0){
            Init();
        }
        // Each call adds another subscription, so two calls make AfterVRIK run twice per solve and
        // need two DisableRotationLimits calls to undo.
        ik.solver.OnPostUpdate += AfterVRIK;
    }

    public void DisableRotationLimits(){
        ik.solver.OnPostUpdate -= AfterVRIK;
    }
}
