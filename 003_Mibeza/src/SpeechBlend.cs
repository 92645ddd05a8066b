/*
 * Drives lip sync on a skinned head mesh from either an AudioSource or the shared microphone
 * recording clip. Every framesPerUpdate physics steps, FixedUpdate captures audio and computes a
 * volume. It then runs the ExtractFeatures and VoiceProfile pipeline to get per-viseme influences,
 * folds them into per-mouth-shape target weights and, in V1 mode, a jaw opening setpoint.
 * LateUpdate eases the blend shape weights toward those targets through a BlendShapeController and
 * rotates the jaw joint toward its setpoint. Start must run first because it builds the template
 * indices, the feature extractor matrices and the influence-to-mouth-shape map. When lipsync is
 * off or nothing is playing, all targets drop to rest.
 */
using Mibeza.Avatars;
using Mibeza.Utility;
using Mibeza.VR;
using SpeechBlendEngine;
using System.Collections.Generic;
using UnityEngine;

public class SpeechBlend : MonoBehaviour
{
    #region mod parameters
    public SkinnedMeshRenderer headMesh;
    [Tooltip("Toggle lipsyncing")]
    public bool lipsyncActive = false;
    public InputSource inputSource = InputSource.AudioSource;
    public AudioSource voiceAudioSource;
    /// <summary>
    /// Sum of absolute sample values over the 256-sample window, spatially adjusted and damped; it
    /// is compared with eyebrowTriggerVolume and scales both blend shape and jaw targets.
    /// </summary>
    [ReadOnly] public float currentVolume;
    [Tooltip("Jaw joint for when not using a mouth open blendshape")]
    public Transform jawJoint;
    [Tooltip("Angular offset for jaw joint opening")]
    public Vector3 jawJointOffset;
    [Tooltip("Link this to the face controller")]
    public Face face;
    public ControlMode controlMode;

    [Tooltip("Blend shape configuration - save this to the Expression Set")]
    public MouthShapes mouthShapes;
    public MouthBlendShapesSetGroup blendShapeSetGroup;

    [HideInInspector]
    public bool showBlendShapeMenu;
    [HideInInspector] public SpeechUtil.VisemeBlendshapeIndexes visemeBlendshapeIndices;
    [HideInInspector] public SpeechUtil.VisemeWeight visemeWeightTuning;
    [HideInInspector] public VoiceProfile.VisemeBlendshapeTemplate shapeTemplate;

    /// <summary>
    /// V1 matches visemes to MouthShapes entries by mesh blend shape index and also drives the jaw;
    /// V2 maps visemes to blend shape sets of the group and leaves the jaw untouched.
    /// </summary>
    public enum ControlMode
    {
        V1,
        V2
    }
    public enum InputSource
    {
        Microphone,
        AudioSource
    }
    //settings
    [Tooltip("Number of calculations to use.")]
    public SpeechUtil.Accuracy accuracy = SpeechUtil.Accuracy.balanced;
    [Tooltip("Number of frames to wait before next calculation (higher number uses less resources but reponds slower)")]
    [Range(1,10)]
    public int framesPerUpdate = 1;
    [Tooltip("Voice type of character")]
    public VoiceProfile.VoiceType voiceType = VoiceProfile.VoiceType.female;
    [Tooltip("Volume scale")]
    public float volumeSensitivity = 1f;

    /// <summary>
    /// Used as the lerp factor from the previous volume to the new one, so 1 takes the new value
    /// outright, 0.5 averages the two and 0 freezes the volume.
    /// </summary>
    [Tooltip("Volume sensitivity damping")]
    public float volumeDamping = 1f;

    [Header("Jaw Settings")]
    [Tooltip("Amplitude of jaw movement")]
    [Space(10)]
    public float jawVolumeScale = 2;

    [Tooltip("Jaw motion speed in degrees per second")]
    public float jawSpeed = 50;
    [Tooltip("Amount in degrees that the mouth can open at its maximum")]
    public float jawMaxDegrees = 5;
    [Tooltip("Direction adjust for jaw opening")]
    public Vector3 jawOpenDirection = new Vector3(1, 0, 0);

    [Tooltip("When the volume goes above this, the eye brows may move")]
    public float eyebrowTriggerVolume = 6f;

    /// <summary>
    /// Maximum weight change per second, so at 300 and 60 fps a shape moves at most 5 units per
    /// frame.
    /// </summary>
    [Tooltip("Blend shape movement speed - reaches x in one second")]
    public float mouthShapeChangeSpeed = 300f;
    #endregion

    #region private vars
    /// <summary>
    /// Jaw rotation target written by CalculateJawMovement and SetMouthToRestState and read by
    /// UpdateJawBone; transMouthOpenRest is the jaw's local rotation captured in Start.
    /// </summary>
    private Quaternion transMouthOpenSetpoint = Quaternion.identity;
    private Quaternion transMouthOpenRest = Quaternion.identity;
    private float jawCsf = 1f;

    private const int SAMPLE_WINDOW_SIZE = 256;
    /// <summary>
    /// Viseme template index to index in mouthShapeWeights, or -1 when the viseme drives no mouth
    /// shape.
    /// </summary>
    private Dictionary<int, int> influenceToMouthshapeMap;

    private float[] influences;
    private float[] influencesTemplate;
    /// <summary>
    /// Target weight per mouth shape, clamped to 0..100 only when it is applied in
    /// UpdateBlendshapes.
    /// </summary>
    public float[] mouthShapeWeights;

    //Below are used to extract sample data from audio source
    private SpeechUtil.Accuracy accuracy_last;
    // Sample range of the frequency of the higest formant to extract (hz)
    private int fLow;
    private int fHigh;
    private float fres;
    private float[,] extractor;
    private float[,] transformer;
    private float[] modifier;

    /// <summary>
    /// Per-viseme target weight, sized in Start to the template's Nvis.
    /// </summary>
    private float[] bs_setpoint;
    private float[,] cmem;
    private float bsMouthOpenSetpoint;
    /// <summary>
    /// Counts physics steps since the last analysis; it is compared with framesPerUpdate.
    /// </summary>
    private int updateFrame = 0;
    private float currentJawOpenAmount;
    private int dominantShape;
    private int[] mouthShapeIndices;
    private int numTargetMouthShapes;
    private BlendShapeController blendshapeController;
    #endregion

    private bool microphoneOn = false;
    private AudioClip micClip; //playback audio clip
    private int readHead;

    public bool dominantOnly;

    void Start()
    {
        // bs_setpoint is sized from the template built here, and fres has to be set before
        // UpdateFeatureExtractor divides by it.
        visemeBlendshapeIndices = new SpeechUtil.VisemeBlendshapeIndexes(VoiceProfile.TemplateFromType(shapeTemplate));
        bs_setpoint = new float[visemeBlendshapeIndices.template.Nvis];
        if (jawJoint != null)
        {
            transMouthOpenSetpoint = jawJoint.localRotation;
        }
        // Without a jaw joint both rotations stay identity, so rest and setpoint are equal.
        transMouthOpenRest = transMouthOpenSetpoint;
        accuracy_last = accuracy;
        fres = ExtractFeatures.CalculateFres();

        // Create extractor matrix
        UpdateFeatureExtractor();

        InitBlendShapeData();
    }

    private void InitBlendShapeData()
    {
        blendshapeController = new BlendShapeController(headMesh, blendShapeSetGroup);

        switch (controlMode)
        {
            case ControlMode.V1:

                numTargetMouthShapes = mouthShapes.mouthShapes.Length;
                mouthShapeIndices = new int[numTargetMouthShapes];
                mouthShapeWeights = new float[numTargetMouthShapes];
                for (int i = 0; i < numTargetMouthShapes; i++)
                {
                    // Stores the mesh blend shape index whose name ends with the configured name;
                    // the loop below matches visemes against this index, and the controller
                    // receives it.
                    mouthShapeIndices[i] = headMesh.sharedMesh.GetBlendShapeIndexEndingWith(mouthShapes.mouthShapes[i].blendshapeName);
                }
                influenceToMouthshapeMap = new Dictionary<int, int>();
                for (int i = 0; i < visemeBlendshapeIndices.template.Nvis; i++)
                {
                    int visemeIndex = visemeBlendshapeIndices.GetByIndex(i);
                    bool found = false;
                    for (int j = 0; j < numTargetMouthShapes; j++)
                    {
                        // Matching is by mesh blend shape index, and the first mouth shape sharing
                        // the viseme's index wins, so a later duplicate never receives that
                        // viseme.
                        if (mouthShapeIndices[j] == visemeIndex)
                        {
                            influenceToMouthshapeMap.Add(i, j);
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        // -1 marks a viseme that drives nothing; CalculateMouthShapes skips it.
                        influenceToMouthshapeMap.Add(i, -1);
                    }
                }
                break;
            case ControlMode.V2:

                numTargetMouthShapes = blendShapeSetGroup.sets.Count;
                mouthShapeIndices = new int[numTargetMouthShapes];
                mouthShapeWeights = new float[numTargetMouthShapes];
                for (int i = 0; i < numTargetMouthShapes; i++)
                {
                    // In V2 the stored index is simply the set number, passed as-is to the
                    // controller.
                    mouthShapeIndices[i] = i;
                }
                influenceToMouthshapeMap = new Dictionary<int, int>();
                for (int i = 0; i < visemeBlendshapeIndices.template.Nvis; i++)
                {
                    // Reads the group's influenceToBlendshapeMap by viseme index, so that array
                    // needs at least Nvis entries or this throws.
                    influenceToMouthshapeMap.Add(i, blendShapeSetGroup.GetBlendshapeSetFromInfluence(i));
                }
                break;
        }
    }

    private void FixedUpdate()
    {
        // Microphone!
        if (microphoneOn && (inputSource != InputSource.Microphone || !lipsyncActive)) microphoneOn = false;

        // Microphone input is analysed regardless of playback, and AudioSource input only while it
        // plays; voiceAudioSource is read in both modes, so it must be assigned.
        if ((voiceAudioSource.isPlaying || inputSource == InputSource.Microphone) & lipsyncActive)
        {
            // Frame update  for more performance
            if (++updateFrame >= framesPerUpdate)
            {
                updateFrame = 0;

                float[] rawAudioData = CaptureAudio();

                if (face && currentVolume > eyebrowTriggerVolume)
                    face.AttemptRaiseEyebrows();

                // The order matters: influences feed the mouth shape weights, and those weights
                // pick the dominant shape for the jaw.
                CalculateInfluences(rawAudioData);
                CalculateMouthShapes();
                CalculateJawMovement();
            }

        } else
        {
            // Zeroes every target, and UpdateBlendshapes then lowers the weights at
            // mouthShapeChangeSpeed instead of dropping them at once.
            SetMouthToRestState();
        }

    }

    private void LateUpdate()
    {
        // Runs after animation is evaluated, so these writes override animated jaw and blend shape
        // values each frame.
        UpdateJawBone();
        UpdateBlendshapes();
    }
 
    void GetMicrophoneAudio(float[] samples, int channel, bool update = true)
    {

        // Start the microphone!
        if (!microphoneOn)
        {
            // The first read after the mic was marked off takes the shared recording clip and
            // restarts reading at sample 0.
            micClip = BSMicrophone.Instance.RecordingClip;
           
            microphoneOn = true;
            readHead = 0;
        }

        // Check for microphone!
        if (!BSMicrophone.Instance.IsRecording() || micClip == null) return;

        // Read all microphone data
        int recordPos = BSMicrophone.Instance.GetPosition();
        // Counts samples recorded since readHead, wrapping around the circular clip; for example,
        // clip size 1000, readHead 900 and recordPos 100 give (1000 + 100 - 900) % 1000 = 200.
        int length = (micClip.samples + recordPos - readHead) % micClip.samples;        
        micClip.GetData(samples, readHead);
        // With update false the read head stays put, so CaptureAudio can take a short window and
        // then read the full buffer from the same position.
        if(update) readHead = (readHead + length) % micClip.samples;
    }

    private float[] CaptureAudio()
    {
        float[] rawAudioData;

        // Keeps the previous volume for the damping lerp at the end.
        float lastVolume = currentVolume;
        currentVolume = 0f;

        // Capture sound from audio source
        float[] samples = new float[SAMPLE_WINDOW_SIZE];
        // AudioSource input takes analysis data from ExtractFeatures and a separate 256-sample
        // output window for the volume.
        if (inputSource == InputSource.AudioSource)
        {
            rawAudioData = ExtractFeatures.GetSoundData(voiceAudioSource);
            voiceAudioSource.GetOutputData(samples, 0); // fill array with samples
        }
        else
        {
            // Reads 256 samples for the volume without advancing, then reads 4096 samples for
            // analysis from the same position and advances the read head.
            GetMicrophoneAudio(samples, 0, false);
            rawAudioData = new float[4096];
            GetMicrophoneAudio(rawAudioData, 0); // fill array with samples
        }

        // Volume is a plain sum of magnitudes, not an average, so 256 samples at amplitude 0.1
        // give 25.6.
        for (int i = 0; i < SAMPLE_WINDOW_SIZE; i++)
        {
            currentVolume += Mathf.Abs(samples[i]);
        }

        // invert the spatialisation curve as we don't inherit sensitivity for free.
        if (voiceAudioSource.spatialBlend > 0)
            currentVolume *= SpatialVolumeMultiplier();

        // lerp for damping in lipsync animation
        currentVolume = Mathf.Lerp(lastVolume, currentVolume, volumeDamping);

        return rawAudioData;
    }

    private float SpatialVolumeMultiplier()
    {
        // Distance from the active rig's camera to the voice source.
        float distance = Vector3.Distance(PlayerRigManager.Instance.ActiveRig.camera.transform.position, voiceAudioSource.transform.position);

        // calculate distance multiplier
        float tmp = voiceAudioSource.minDistance / distance;
        float volume = 0f;

        // Inside minDistance the result is 1, beyond maxDistance it is 0, and otherwise it lerps
        // from 1 to minDistance/distance by spatialBlend; with minDistance 1, distance 4 and
        // spatialBlend 1 the result is 0.25.
        if (distance < voiceAudioSource.minDistance)
            volume = 1f;
        else if (distance > voiceAudioSource.maxDistance)
            volume = 0;
        else
            volume = Mathf.Lerp(1f, tmp, voiceAudioSource.spatialBlend);

        return volume;
    }

    void CalculateInfluences(float[] rawAudioData)
    {
        // Converts the accuracy's frequency bounds from Hz to bin indices by dividing by fres;
        // with fres 10 Hz, 1000 Hz becomes bin 100.
        fLow = Mathf.RoundToInt(ExtractFeatures.getlf(accuracy) / fres);                       // Max freqency of F1                   
        fHigh = Mathf.RoundToInt(ExtractFeatures.gethf(accuracy) / fres);  // Max frequency of F2
        // Rebuilds the extractor matrices only when accuracy changed since the last analysis.
        if (accuracy_last != accuracy)
            UpdateFeatureExtractor();
        accuracy_last = accuracy;

        // Extract features
        ExtractFeatures.FeatureOutput featureOutput = ExtractFeatures.Evaluate(ExtractFeatures.ExtractSample(rawAudioData, extractor, transformer, modifier, ref cmem, fLow, fHigh, accuracy), voiceType, accuracy);
        // Calc influences
        this.influences = new float[ExtractFeatures.no_visemes];

        // for each "regression cluster"
        for (int i = 0; i < featureOutput.size; i++)
        {
            // Define influences (these are the output weights of each viseme neuron
            for (int j = 0; j < ExtractFeatures.no_visemes; j++)
            {
                // Each viseme influence is the sum over clusters of the profile's output for that
                // cluster times the cluster weight w.
                this.influences[j] += VoiceProfile.Influence(voiceType, featureOutput.reg[i], j, accuracy) * featureOutput.w[i];
            }
        }

        // Converts the generic viseme outputs into the chosen template's Nvis entries.
        influencesTemplate = VoiceProfile.InfluenceTemplateTransform(influences, shapeTemplate); //converts to the required template output

        // The per-viseme tuning multiplier is applied last, after the template transform.
        for (int i = 0; i < visemeBlendshapeIndices.template.Nvis; i++) influencesTemplate[i] *= visemeWeightTuning.GetByIndex(i);
    }

    private void UpdateFeatureExtractor()
    {
        extractor = ExtractFeatures.BuildExtractor(fres, ExtractFeatures.getlf(accuracy), ExtractFeatures.gethf(accuracy), accuracy);
        // cmem is passed by ref to every ExtractSample call, so reallocating it here discards the
        // carried state whenever accuracy changes.
        cmem = new float[ExtractFeatures.getC(accuracy) + 1, 2];
        modifier = ExtractFeatures.CreateCC_lifter(accuracy);
        transformer = ExtractFeatures.GenerateTransformer(accuracy);
        fLow = Mathf.RoundToInt(ExtractFeatures.getlf(accuracy) / fres);                       // Max freqency of F1                   
        fHigh = Mathf.RoundToInt(ExtractFeatures.gethf(accuracy) / fres);  // Max frequency of F2
    }

    void CalculateMouthShapes()
    {
        // Weights are rebuilt from zero each analysis because the loop below only raises them.
        for (int i = 0; i < numTargetMouthShapes; i++)
        {
            mouthShapeWeights[i] = 0;
        }

        // Set target values by influences
        for (int i = 0; i < visemeBlendshapeIndices.template.Nvis; i++)
        {
            // calculate "viseme bs_setpoint" from influence array, volume and volumesensitivity
            bs_setpoint[i] = influencesTemplate[i] * 100f * currentVolume * volumeSensitivity;

            // each mouth shape takes the maximum of the visemes mapped to it
            if (influenceToMouthshapeMap[i] != -1)
            {
                // With influence 0.5, volume 2 and sensitivity 1, the setpoint is 100; two visemes
                // mapped to one shape at 40 and 70 leave that shape at 70.
                int target = influenceToMouthshapeMap[i];
                mouthShapeWeights[target] = mouthShapeWeights[target] > bs_setpoint[i] ? mouthShapeWeights[target] : bs_setpoint[i];
            }
        }        

        // keep only the strongest mouth shape
        if (dominantOnly)
        {
            // Ties keep the lowest index, and if every weight is 0 or below, index 0 survives
            // while the rest are zeroed.
            float maxWeight = 0f;
            int maxIndex = 0;
            for (int i = 0; i < mouthShapeWeights.Length; i++)
            {
                if (mouthShapeWeights[i] > maxWeight)
                {
                    maxWeight = mouthShapeWeights[i];
                    maxIndex = i;
                }
            }
            for (int i = 0; i < mouthShapeWeights.Length; i++)
            {
                if (i != maxIndex)
                {
                    mouthShapeWeights[i] = 0f;
                }
            }
        }
    }

    private void UpdateBlendshapes()
    {
        // Blendshape
        for (int i = 0; i < numTargetMouthShapes; i++)
        {
            // Starts from the controller's current weight, so the change is rate-limited from
            // wherever the shape actually is.
            float blendshapeValueCurrent = blendshapeController.GetWeight(mouthShapeIndices[i]);
            float mouthShapeWeight = Mathf.Clamp(mouthShapeWeights[i], 0, 100);
            float mouthShapeWeightDamped = Mathf.MoveTowards(blendshapeValueCurrent, mouthShapeWeight, mouthShapeChangeSpeed * Time.deltaTime);
            blendshapeController.SetWeight(mouthShapeIndices[i], mouthShapeWeightDamped);
        }
        // Evaluate is called once, after every weight has been set.
        blendshapeController.Evaluate();
    }

    void SetMouthToRestState()
    {
        // The jaw target goes back to the rest rotation captured in Start.
        transMouthOpenSetpoint = Quaternion.Euler(transMouthOpenRest.eulerAngles);
        for (int i = 0; i < visemeBlendshapeIndices.template.Nvis; i++)
        {
            bs_setpoint[i] = 0f;
        }
        for (int i = 0; i < numTargetMouthShapes; i++)
        {
            mouthShapeWeights[i] = 0f;
        }
    }

    private void CalculateJawMovement()
    {
        // The jaw scale lookup below indexes the MouthShapes asset, which lines up with
        // mouthShapeWeights only in V1.
        if(controlMode ==ControlMode.V2) return;

        float dominantShapeScore = 0;
        for (int i = 0; i < numTargetMouthShapes; i++)
        {
            // The comparison is strict, so if every weight is 0, dominantShape keeps its previous
            // value (0 at first).
            if (dominantShapeScore < mouthShapeWeights[i]) { dominantShape = i; dominantShapeScore = mouthShapeWeights[i]; }
        }
        jawCsf = mouthShapes.mouthShapes[dominantShape].jawMovementScale;

        if (jawJoint) //when not using mouth open blendshape, animate the jawjoint itself
        {
            // Volume 2, jawVolumeScale 2 and jawCsf 1 give 4 degrees, capped at jawMaxDegrees.
            float jawOpenAmount = Mathf.Clamp(currentVolume * jawVolumeScale * jawCsf, 0f, jawMaxDegrees);
            // This runs from FixedUpdate, so Time.deltaTime is the fixed step; at 50 deg/s and
            // 0.02 s the opening changes by at most 1 degree per analysis.
            float tmp = Mathf.MoveTowards(currentJawOpenAmount, jawOpenAmount, jawSpeed * Time.deltaTime);
            currentJawOpenAmount = tmp;
            // The opening is added to the rest Euler angles along jawOpenDirection, so (1,0,0)
            // opens around local X.
            transMouthOpenSetpoint = Quaternion.Euler(transMouthOpenRest.eulerAngles + (jawOpenDirection * tmp));
        }
    }
    private void UpdateJawBone()
    {
        if (jawJoint)
        {
            // Applied every frame so the bone is pulled to the setpoint over any animated pose.
            jawJoint.transform.localRotation = Quaternion.Lerp(jawJoint.transform.localRotation, transMouthOpenSetpoint, jawSpeed);
        }
    }

    /// <summary>
    /// Public toggle; FixedUpdate reads it on the next step and resets targets when it is false.
    /// </summary>
    public void SetLipSyncState(bool active)
    {
        lipsyncActive = active;
    }
}
