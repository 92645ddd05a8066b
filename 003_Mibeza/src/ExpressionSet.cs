/*
 * Stores facial expressions as arrays of blend shape weights and applies them to a
 * SkinnedMeshRenderer. blendShapes holds names, and blendShapeIndexes maps each name to an index
 * on the target mesh. ApplyExpressionToRenderer uses that mapping to tween weights in play mode or
 * set them instantly outside it. Expressions are looked up by emotion or by key, and the preview
 * helpers store the target renderer's weights into, or recall them from, the expression named by
 * currentExpressionKey.
 */
using System.Collections.Generic;
using UnityEngine;
using Mibeza.Avatars;
using Mibeza.Utility;
using DG.Tweening;
using System;

[Serializable]
public class Expression
{
    public Emotions emotion;
    public string key;
    //this array matches the blendshapeset in Renderer Order.
    //blendWeights[i] is the weight for the renderer blendShapes[i];
    public float[] blendWeights;
    public float faceMotion = 1;
}

[CreateAssetMenu(fileName = "ExpressionSet", menuName = "Mibeza/ExpressionSet", order = 1)]
public class ExpressionSet : ScriptableObject
{
    public string[] blendShapes;
    public Expression[] expressions;
    private List<string> usedBlendShapes;

    [HeaderAttribute("Preview")]
    [NonSerialized] public SkinnedMeshRenderer targetRenderer;
    [NonSerialized] string currentExpressionKey;

    /// <summary>
    /// Not serialized, so MapBlendshapeKeysToRenderer must fill it before an expression can be
    /// applied.
    /// </summary>
    [NonSerialized] int[] blendShapeIndexes;

    private void StoreBlendshapes()
    {
        if (usedBlendShapes == null)
        {
            usedBlendShapes = new List<string>();
        }

        Mesh mesh = targetRenderer.sharedMesh;
        int blendShapesCount = mesh.blendShapeCount;
        Expression expression = GetExpression(currentExpressionKey);
        for (int i = 0; i < blendShapesCount; i++)
        {
            // Only shapes with a non-zero weight are recorded as used, and each name only once.
            if (targetRenderer.GetBlendShapeWeight(i) != 0 && !usedBlendShapes.Contains(mesh.GetBlendShapeName(i)))
            {
                usedBlendShapes.Add(mesh.GetBlendShapeName(i));
            }

            expression.blendWeights[i] = targetRenderer.GetBlendShapeWeight(blendShapeIndexes[i]);
        }
    }

    private void RecallBlendshapes()
    {
        Expression expression = GetExpression(currentExpressionKey);

        ApplyExpressionToRenderer(targetRenderer, expression, 0);
    }

    public bool TargetRendererNotSet()
    {
        return targetRenderer == null;
    }

    /// <summary>
    /// Returns the first expression with that emotion, or null; the key overload works the same
    /// way.
    /// </summary>
    public Expression GetExpression(Emotions emotion)
    {
        for (int j = 0; j < expressions.Length; j++)
        {
            if (expressions[j].emotion == emotion)
            {
                return expressions[j];
            }
        }

        return null;
    }

    public Expression GetExpression(string key)
    {
        for (int j = 0; j < expressions.Length; j++)
        {
            if (expressions[j].key == key)
            {
                return expressions[j];
            }
        }

        return null;
    }

    public void ApplyExpressionToRenderer(SkinnedMeshRenderer renderer, Expression expression, float transitionTime = 0.5f)
    {
        // The loop runs over the mesh's blend shape count, so blendWeights and blendShapeIndexes
        // need at least that many entries.
        int shapesLen = renderer.sharedMesh.blendShapeCount;

        for (int i = 0; i < shapesLen; i++)
        {
            if (Application.isPlaying)
            {
                renderer.DOBlendShapeWeight(blendShapeIndexes[i], expression.blendWeights[i], transitionTime);
            }
            else
            {
                renderer.SetBlendShapeWeight(blendShapeIndexes[i], expression.blendWeights[i]);
            }
        }
    }
    /// <summary>
    /// Rebuilds blendShapes from the renderer's mesh in mesh order, the order that blendWeights
    /// follows.
    /// </summary>
    protected void CreateMapping(SkinnedMeshRenderer renderer)
    {
        blendShapes = new string[renderer.sharedMesh.blendShapeCount];

        for (int i = 0; i < renderer.sharedMesh.blendShapeCount; i++)
        {
            blendShapes[i] = renderer.sharedMesh.GetBlendShapeName(i);
        }
    }

    private void MapBlendshapeKeysToRenderer()
    {
        Debug.Log("Remapping blendshapes");
        blendShapeIndexes = new int[blendShapes.Length];
        for (int j = 0; j < blendShapes.Length; j++)
        {
            // Matching is by suffix, so names carrying a prefix on the mesh still map; unmatched
            // names get -1 and a warning.
            int index = targetRenderer.sharedMesh.GetBlendShapeIndexEndingWith(blendShapes[j]);
            if (index == -1)
            {
                Debug.LogWarning(targetRenderer.name + " doesn't have a blendshape name ending with " + blendShapes[j] + " (" + j + ")");
            }
            blendShapeIndexes[j] = index;
        }
    }
}
