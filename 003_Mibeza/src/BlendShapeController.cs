/*
 * Sets blend shape weights on a SkinnedMeshRenderer in one of two modes. Without a
 * BlendShapesSetGroup, indexes are raw mesh blend shape indexes and calls go straight to the
 * renderer. With a group, indexes select sets: SetWeight stores a per-set weight, and Evaluate
 * combines the sets into each used shape's weight and writes the results to the renderer. TweenTo
 * tweens one set's shapes directly. RefreshCache, run by the constructor and SetRenderer, maps the
 * group's keys to mesh indexes and caches each set's value per key.
 */
using UnityEngine;
using DG.Tweening;
using Mibeza.Utility;

public class BlendShapeController
{
    readonly BlendShapesSetGroup blendShapeSets;
    SkinnedMeshRenderer renderer;

    float[] weights;
    float[] accumlator;

    int numShapes;
    int numSets;

    /// <summary>
    /// Mesh index for each used key, or -1 where the mesh has no match; those keys are skipped when
    /// writing.
    /// </summary>
    int[] usedBlendShapesIndexes;

    /// <summary>
    /// Rows are sets and columns are used keys, as filled by RefreshCache.
    /// </summary>
    float[,] blendShapeSetWeights;

    public BlendShapeController(SkinnedMeshRenderer renderer, BlendShapesSetGroup blendShapesSetGroup = null)
    {
        this.blendShapeSets = blendShapesSetGroup;
        this.renderer = renderer;

        RefreshCache();
    }

    public void Evaluate()
    {
        if (!blendShapeSets)
        {
            return;
        }

        if (accumlator == null)
        {
            accumlator = new float[blendShapeSets.usedBlendShapeKeys.Count];
        }

        for (int j = 0; j < accumlator.Length; j++)
        {
            accumlator[j] = 0;
        }

        for (int i = 0; i < weights.Length; i++)
        {
            // Sets at zero or below cannot raise a shape above its zeroed start, so they are
            // skipped.
            if(weights[i] <= 0)
            {
                continue;
            }

            for (int j = 0; j < accumlator.Length; j++)
            {

                // Set weights are on a 0–100 scale, so they are scaled to 0–1 and multiplied by
                // the set's value for each key. For each key the largest contribution wins rather
                // than the sum: set A at 100 with value 40 and set B at 50 with value 60 give
                // max(40, 30) = 40.
                float rw = blendShapeSetWeights[i, j] * (weights[i] * 0.01f);
                accumlator[j] = rw > accumlator[j] ? rw : accumlator[j];
            }
        }

        for (int j = 0; j < accumlator.Length; j++)
        {
            if (usedBlendShapesIndexes[j] >= 0)
            {
                renderer.SetBlendShapeWeight(usedBlendShapesIndexes[j], accumlator[j]);
            }
        }


    }

    /// <summary>
    /// In group mode only the stored set weights are cleared; the renderer keeps its values until
    /// the next Evaluate.
    /// </summary>
    public void ClearWeights()
    {
        if (blendShapeSets)
        {
            if (weights == null)
            {
                return;
            }

            for (int i = 0; i < weights.Length; i++)
            {
                weights[i] = 0;
            }
        }
        else
        {
            for (int i = 0; i < renderer.sharedMesh.blendShapeCount; i++)
            {
                renderer.SetBlendShapeWeight(i, 0);
            }
        }
    }

    public void SetWeight(int index, float weight)
    {
        if (blendShapeSets)
        {
            if(weights == null)
            {
                weights = new float[blendShapeSets.sets.Count];
            }

            weights[index] = weight;
        }
        else
        {
            renderer.SetBlendShapeWeight(index, weight);
        }
    }

    public float GetWeight(int index)
    {
        if (blendShapeSets)
        {
            return weights[index];
        }
        else
        {
            return  renderer.GetBlendShapeWeight(index);
        }
    }


    public void TweenTo(int index, float weight = 1, float transitionTime = 0.2f)
    {
        if(blendShapeSets)
        {
            for(int i =0;  i <usedBlendShapesIndexes.Length; i++)
            {
                if(usedBlendShapesIndexes[i] >= 0)
                {
                    // Every used shape tweens toward this set's value times weight, so shapes the
                    // set doesn't list (value 0) tween to 0; stored set weights play no part.
                    renderer.DOBlendShapeWeight(usedBlendShapesIndexes[i], blendShapeSetWeights[index, i] * weight, transitionTime);
                }
            }
        }
        else
        {
            renderer.DOBlendShapeWeight(index, weight, transitionTime);
        }
    }

    public void SetRenderer( SkinnedMeshRenderer newRenderer)
    {
        renderer = newRenderer;
        RefreshCache();
    }

    public void RefreshCache()
    {
        if(blendShapeSets == null)
        {
            return;
        }

        numShapes = blendShapeSets.usedBlendShapeKeys.Count;
        numSets = blendShapeSets.sets.Count;

        // Rebuilding resets all stored set weights to zero.
        weights = new float[numSets];

        usedBlendShapesIndexes = new int[numShapes];

        for (int i = 0; i < numShapes; i++)
        {
            string key = blendShapeSets.usedBlendShapeKeys[i];

            int index = renderer.sharedMesh.GetBlendShapeIndexContains(key);

            if(index == -1)
            {
                Debug.LogWarning($"{renderer.name} does not have a BlendShape ending with {key}" + $" ({i})");
            }

            usedBlendShapesIndexes[i] = index;
        }

        blendShapeSetWeights = new float[numSets, numShapes];

        for (int i = 0; i < numSets; i++)
        {
            var set = blendShapeSets.sets[i];

            for (int j = 0; j < numShapes; j++)
            {
                blendShapeSetWeights[i, j] = set.GetBlendShapeWeight(blendShapeSets.usedBlendShapeKeys[j]);
            }
        }
    }
}
