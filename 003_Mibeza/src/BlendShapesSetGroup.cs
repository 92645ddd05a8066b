/*
 * An asset grouping BlendShapesSets with the list of blend shape keys they use, with lookup of a
 * set by its key.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "BlendshapeSetGroup", menuName = "Mibeza/BlendshapeSetGroup", order = 1)]
public class BlendShapesSetGroup : ScriptableObject
{
    public List<BlendShapesSet> sets;

    public List<string> usedBlendShapeKeys;


    [NonSerialized]
    public SkinnedMeshRenderer targetRenderer;

    [NonSerialized]
    string currentBlendShapesSetKey;

    int currentBlendShapesSetIndex = -1;

    BlendShapeController editorController;

    /// <summary>
    /// With an unknown key, the -1 index makes the list indexer throw.
    /// </summary>
    public BlendShapesSet GetBlendShapeSet(string key)
    {
        return sets[GetBlendShapeSetIndex(key)];
    }

    /// <summary>
    /// Linear search that returns the first set whose key matches, or -1.
    /// </summary>
    public int GetBlendShapeSetIndex(string key)
    {
        for (int i = 0; i < sets.Count; i++)
        {
            if (sets[i].key == key)
            {
                return i;
            }
        }

        return -1;
    }
}
