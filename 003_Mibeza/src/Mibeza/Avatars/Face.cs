/*
 * Drives an avatar's face blendshapes on a SkinnedMeshRenderer: timed blinking, eyes held closed
 * on request, brief random eyebrow raises and emotion expressions, all animated with DOTween.
 * Start resolves the blink and eyebrow indices from shape names. It also picks one of two
 * expression paths: a BlendShapeController built from emotionBlendshapes, or a map from
 * expressionSet names to mesh indices. SetEmotion later follows the same choice. Blinks are
 * scheduled in LateUpdate, and the eyebrow coroutine snapshots brow weights that SetEmotion
 * restores if it cuts a raise short.
 */
using System.Collections;
using Mibeza.Utility;
using DG.Tweening;
using UnityEngine;

namespace Mibeza.Avatars
{
    public class Face : MonoBehaviour
    {
        public SkinnedMeshRenderer faceRenderer;
        
        // emotions
        [Header("Expressions")] 
        public ExpressionSet expressionSet;

        /// <summary>
        /// This is the duration in seconds of every SetEmotion tween, on both expression paths.
        /// </summary>
        public float expressionTransitionTime = 0.7f;

        /// <summary>
        /// When assigned, this takes priority over expressionSet: Start builds a controller from
        /// it, and SetEmotion looks up sets by the emotion's enum name.
        /// </summary>
        public BlendShapesSetGroup emotionBlendshapes;

        /// <summary>
        /// These are mesh blendshape indices. They are compared with the mapped mesh index, not
        /// with positions in the expression set.
        /// </summary>
        [Tooltip("Do not overwrite these ones as controlled by other scripts - usually the blinks")]
        public int[] reservedBlendshapes;
        
        // blinking
        [Header("Blinking")]
        
        [Tooltip("Enable blinking")]
        public bool blinkingEnabled = true;
        /// <summary>
        /// This is in blinks per minute: 25 gives an expected gap of 60 / 25 = 2.4 seconds.
        /// </summary>
        [Range(12f, 40f)]
        [SerializeField]
        private float blinkRate = 25f;
        
        /// <summary>
        /// Blink shapes are matched by the end of their names. If either side is missing,
        /// InitBlinking switches blinking off.
        /// </summary>
        public string leftBlinkBlendshape = "";
        public string rightBlinkBlendshape = "";
        
        /// <summary>
        /// This is the fractional spread of each gap. A value of 0.5 with a 2.4 second gap draws
        /// the next blink between 1.2 and 3.6 seconds after the last one.
        /// </summary>
        [SerializeField]
        private float blinkRandomness = 0.5f;

        /// <summary>
        /// Blinks and OpenEyes return both blink shapes to this weight, and blinks and CloseEyes
        /// push them to 100.
        /// </summary>
        [SerializeField]
        private float maxEyeOpen;
        /// <summary>
        /// While this is true, LateUpdate starts no blinks.
        /// </summary>
        private bool keepEyesClosed;

        // eyebrows
        [Range(0f, 1f)] [SerializeField] private float eyebrowRaiseFactor = 0.2f;

        /// <summary>
        /// Each brow shape found is raised by the same amount on top of its own current weight.
        /// </summary>
        [Header("Eye brows")]
        public string[] eyeBrowBlendshapes;
        /// <summary>
        /// This holds the mesh index for each eyebrow name, or -1 where none was found. It stays
        /// null until InitEyebrows runs, and the coroutine checks for that.
        /// </summary>
        private int[] eyeBrowBlendshapesIndex;

        private BlendShapeController blendShapeController;

        /// <summary>
        /// Both values are redrawn at every accepted raise: upTime from 0.1 to 0.8 seconds, and a
        /// cooloff of 0.5 to 3 seconds before the next unforced raise.
        /// </summary>
        [ReadOnly] public float upTime = .5f;
        [ReadOnly] public float eyeBrowCooloffTime = 2f;

        /// <summary>
        /// This is the tween duration for each brow going up and again for coming back down.
        /// </summary>
        public float raiseSpeed = .1f;

        // blinking stuff
        private float lastBlinkTime;
        /// <summary>
        /// This starts at zero, so the first LateUpdate with blinking enabled blinks right away.
        /// </summary>
        private float nextBlinkTime;
        private const float BlinkSpeed = 0.1f;

        private int leftBlinkBlendShapeIndex;
        private int rightBlinkBlendShapeIndex;

        /// <summary>
        /// This holds the mesh blendshape index for each name in expressionSet.blendShapes, in the
        /// same order.
        /// </summary>
        private int[] blendShapeMap;

        /// <summary>
        /// eyebrowsUp blocks overlapping raises and tells SetEmotion whether the brows need
        /// restoring.
        /// </summary>
        private float lastEyebrowsUpTime;
        private bool eyebrowsUp;

        /// <summary>
        /// This is an index into expressionSet.expressions; that entry's faceMotion scales eyebrow
        /// raises.
        /// </summary>
        [HideInInspector]
        public int currentExpression;
        
        public bool EyesClosed => keepEyesClosed;

        private Coroutine browsRaiseCoroutine;

        /// <summary>
        /// Brow weights are captured at the start of a raise. They are read back at the end of the
        /// raise, and by SetEmotion when it interrupts one.
        /// </summary>
        private float[] preBrowState;

        /// <summary>
        /// Without a renderer, nothing is initialised: the eyebrow index array stays null and the
        /// controller stays unset.
        /// </summary>
        private void Start()
        {
            if (!faceRenderer)
                return;

            InitBlinking();

            if (emotionBlendshapes)
                blendShapeController = new BlendShapeController(faceRenderer, emotionBlendshapes);
            else
                CreateBlendshapeMap();

            InitEyebrows();
        }

        private void InitEyebrows()
        {
            eyeBrowBlendshapesIndex = new int[eyeBrowBlendshapes.Length];
            for (var i = 0; i < eyeBrowBlendshapes.Length; i++)
            {
                eyeBrowBlendshapesIndex[i] = faceRenderer.sharedMesh.GetBlendShapeIndexEndingWith(eyeBrowBlendshapes[i]);
                if (eyeBrowBlendshapesIndex[i] == -1)
                {
                    Debug.LogWarning(gameObject.name + " can't find blendshape " + eyeBrowBlendshapes[i]);
                }
            }
        }

        /// <summary>
        /// Both lids are set to maxEyeOpen at start, so the face begins in its open pose.
        /// </summary>
        private void InitBlinking()
        {
            leftBlinkBlendShapeIndex = faceRenderer.sharedMesh.GetBlendShapeIndexEndingWith(leftBlinkBlendshape);
            rightBlinkBlendShapeIndex = faceRenderer.sharedMesh.GetBlendShapeIndexEndingWith(rightBlinkBlendshape);
            
            if ((leftBlinkBlendShapeIndex == -1) || (rightBlinkBlendShapeIndex == -1))
            {
                Debug.LogWarning("Blinking blendshapes for avatar not found - disabling blinks");
                blinkingEnabled = false;
                return;
            }

            faceRenderer.SetBlendShapeWeight(leftBlinkBlendShapeIndex, maxEyeOpen);
            faceRenderer.SetBlendShapeWeight(rightBlinkBlendShapeIndex, maxEyeOpen);
        }

        /// <summary>
        /// The eyes stay shut until OpenEyes, because LateUpdate checks keepEyesClosed before
        /// blinking.
        /// </summary>
        public void CloseEyes()
        {
            keepEyesClosed = true;
            faceRenderer.DOBlendShapeWeight(leftBlinkBlendShapeIndex, 100, BlinkSpeed).SetEase(Ease.Linear);
            faceRenderer.DOBlendShapeWeight(rightBlinkBlendShapeIndex, 100, BlinkSpeed).SetEase(Ease.Linear);
        }

        public void OpenEyes()
        {
            keepEyesClosed = false;
            faceRenderer.DOBlendShapeWeight(leftBlinkBlendShapeIndex, maxEyeOpen, BlinkSpeed).SetEase(Ease.Linear);
            faceRenderer.DOBlendShapeWeight(rightBlinkBlendShapeIndex, maxEyeOpen, BlinkSpeed).SetEase(Ease.Linear);
        }

        /// <summary>
        /// A name that matches nothing stays as -1 in the map after the warning.
        /// </summary>
        private void CreateRemapForRenderer()
        {
            if (expressionSet == null)
                return;

            blendShapeMap = new int[expressionSet.blendShapes.Length];

            for (var i = 0; i < expressionSet.blendShapes.Length; i++)
            {
                var blendshapeMap = faceRenderer.sharedMesh.GetBlendShapeIndexEndingWith(expressionSet.blendShapes[i]);
                if (blendshapeMap == -1)
                    Debug.LogWarning(faceRenderer.name + " doesn't have a blendshape name ending with " + expressionSet.blendShapes[i] + " (" + i + ")");

                blendShapeMap[i] = blendshapeMap;
            }
        }

        /// <summary>
        /// A raise is rejected while one is already running. Unless forced, it is also rejected
        /// during the cooloff drawn at the previous raise.
        /// </summary>
        public void AttemptRaiseEyebrows(bool force = false)
        {
            if (eyebrowsUp)
                return;

            if (!force && lastEyebrowsUpTime + eyeBrowCooloffTime > Time.time)
                return;

            lastEyebrowsUpTime = Time.time;
            eyeBrowCooloffTime = Random.Range(0.5f, 3.0f);

            upTime = Random.Range(BlinkSpeed, 0.8f);
            
            browsRaiseCoroutine = StartCoroutine(EyeBrowsUpDown());
        }

        /// <summary>
        /// Raises each found brow by the same amount above its current weight, waits upTime, then
        /// tweens it back to the captured weight. For example, a factor of 0.2, a random draw of
        /// 1.0 and a faceMotion of 1 give Clamp01(0.2) * 100 = 20, so a brow at 30 tweens to 50 and
        /// later back to 30.
        /// </summary>
        public IEnumerator EyeBrowsUpDown()
        {
            if(eyeBrowBlendshapesIndex == null)
                yield break;
            
            //scale eyebrow raising with currentExpression
            //some expressions use eyebrows more (all other things considered?)
            var faceMotion = expressionSet ? expressionSet.expressions[currentExpression].faceMotion : 1f;
            var browRaised = Mathf.Clamp01(eyebrowRaiseFactor * Random.Range(0.8f, 1.2f) * faceMotion) * 100; // use eyebrowRaiseFactor to calculate how much to raise eyebrows

            eyebrowsUp = true;

            // The snapshot is taken before any tween starts, so the return target is the pre-raise
            // pose.
            preBrowState = new float[eyeBrowBlendshapesIndex.Length];

            for (var i = 0; i < eyeBrowBlendshapesIndex.Length; i++)
            {
                if (eyeBrowBlendshapesIndex[i] != -1)
                {
                    preBrowState[i] = faceRenderer.GetBlendShapeWeight(eyeBrowBlendshapesIndex[i]);
                }
            }

            for (var i = 0; i < eyeBrowBlendshapesIndex.Length; i++)
            {
                if (eyeBrowBlendshapesIndex[i] != -1)
                {
                    faceRenderer.DOBlendShapeWeight(eyeBrowBlendshapesIndex[i], Mathf.Clamp(preBrowState[i] + browRaised, 0, 100), raiseSpeed);
                }
            }

            yield return new WaitForSeconds(upTime);

            for (var i = 0; i < eyeBrowBlendshapesIndex.Length; i++)
            {
                if (eyeBrowBlendshapesIndex[i] != -1)
                {
                    faceRenderer.DOBlendShapeWeight(eyeBrowBlendshapesIndex[i], preBrowState[i], raiseSpeed);
                }
            }

            eyebrowsUp = false;
        }

        /// <summary>
        /// Each lid tweens linearly to 100 in 0.1 seconds, then back to maxEyeOpen over another 0.1
        /// seconds. The next blink time is drawn even when there is no renderer.
        /// </summary>
        public void Blink()
        {
            lastBlinkTime = Time.time;
            var expectedBlinkTime = 60f / blinkRate;

            if (faceRenderer)
            {
                faceRenderer.DOBlendShapeWeight(leftBlinkBlendShapeIndex, 100, BlinkSpeed).SetEase(Ease.Linear).OnComplete(() => { faceRenderer.DOBlendShapeWeight(leftBlinkBlendShapeIndex, maxEyeOpen, BlinkSpeed); });
                faceRenderer.DOBlendShapeWeight(rightBlinkBlendShapeIndex, 100, BlinkSpeed).SetEase(Ease.Linear).OnComplete(() => { faceRenderer.DOBlendShapeWeight(rightBlinkBlendShapeIndex, maxEyeOpen, BlinkSpeed); });
            }

            nextBlinkTime = lastBlinkTime + Random.Range(expectedBlinkTime * (1 - blinkRandomness), expectedBlinkTime * (1 + blinkRandomness));
        }

        /// <summary>
        /// This sets both lids immediately, without a tween.
        /// </summary>
        private void SetEyesClosed(float amount)
        {
            faceRenderer.SetBlendShapeWeight(leftBlinkBlendShapeIndex, amount);
            faceRenderer.SetBlendShapeWeight(rightBlinkBlendShapeIndex, amount);
        }

        private void LateUpdate()
        {
            if (!keepEyesClosed && blinkingEnabled && nextBlinkTime < Time.time)
            {
                Blink();
            }
        }

        /// <summary>
        /// With emotionBlendshapes, the controller path is used and expressionSet is ignored.
        /// Otherwise, the matching expression's weights are tweened onto the mapped shapes.
        /// </summary>
        public void SetEmotion(Emotions emotion)
        {
            // Neutral is a no-op
            if (emotion == Emotions.Neutral)
                return;
            
            if (emotionBlendshapes)
            {
                // stop any running eyebrow raise so the eyebrows don't stay up after the expression changes
                if (browsRaiseCoroutine != null)
                {
                    StopCoroutine(browsRaiseCoroutine);
                    if (eyebrowsUp)
                    {
                        for (var i = 0; i < eyeBrowBlendshapesIndex.Length; i++)
                        {
                            if (eyeBrowBlendshapesIndex[i] != -1)
                                faceRenderer.DOBlendShapeWeight(eyeBrowBlendshapesIndex[i], preBrowState[i], raiseSpeed);
                        }
                    }
                    eyebrowsUp = false;
                }
                
                // The set is requested by the emotion's enum member name, as a string.
                var setIdx = emotionBlendshapes.GetBlendShapeSetIndex(System.Enum.GetName(typeof(Emotions), emotion));
                // This is null-conditional because Start creates the controller only when a
                // renderer exists.
                blendShapeController?.TweenTo(setIdx, 1f, expressionTransitionTime);
                return;
            }
            
            var expr = GetExpressionForEmotion(emotion);

            if (expr != null)
                ChangeBlendShapes(expr, expressionTransitionTime);
            else
                Debug.LogWarning("Missing expression for " + emotion);
        }

        /// <summary>
        /// This returns the first expression whose emotion matches, so any later duplicates are
        /// never used.
        /// </summary>
        private Expression GetExpressionForEmotion(Emotions emotion)
        {
            if (expressionSet == null)
            {
                Debug.LogWarning("No expression set for avatar " + gameObject.name + " so you won't get any face emotions");
                return null;
            }

            for (var i = 0; i < expressionSet.expressions.Length; i++)
            {
                if (expressionSet.expressions[i].emotion == emotion)
                    return expressionSet.expressions[i];
            }

            Debug.LogWarning("No expression found for emotion " + emotion + " in " + expressionSet.name);
            return null;
        }

        /// <summary>
        /// Each shape tweens independently over transitionTime, starting from its current weight.
        /// </summary>
        private void ChangeBlendShapes(Expression expression, float transitionTime = 0.2f)
        {
            if (blendShapeMap == null)
            {
                Debug.LogError("blendShapeMap is null");
                return;
            }

            // This loop runs over the entries present in both blendShapeMap and blendWeights,
            // which are sized from the expression set, and maps each to its mesh index.
            for (int i = 0, n = Mathf.Min(blendShapeMap.Length, expression.blendWeights.Length); i < n; i++)
            {
                var isReserved = false;

                for (var j = 0; j < reservedBlendshapes.Length; j++)
                {
                    if (blendShapeMap[i] == reservedBlendshapes[j])
                    {
                        isReserved = true;
                        break; // leave out expressions that are reserved for other things, like blinking
                    }
                }

                if (!isReserved) 
                    faceRenderer.DOBlendShapeWeight(blendShapeMap[i], expression.blendWeights[i], transitionTime);
            }
        }


        /// <summary>
        /// Overwrites set.blendShapes on the passed set itself with every blendshape name of the
        /// renderer's mesh, in mesh order.
        /// </summary>
        protected void CreateMapping(SkinnedMeshRenderer renderer, ExpressionSet set)
        {
            set.blendShapes = new string[renderer.sharedMesh.blendShapeCount];
            for (var i = 0; i < renderer.sharedMesh.blendShapeCount; i++)
            {
                set.blendShapes[i] = renderer.sharedMesh.GetBlendShapeName(i);
            }
        }

        /// <summary>
        /// Rebuilds blendShapeMap from the current expressionSet. Start calls it only when
        /// emotionBlendshapes is not assigned.
        /// </summary>
        public void CreateBlendshapeMap()
        {
            CreateRemapForRenderer();
        }
    }
}
