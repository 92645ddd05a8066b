/*
 * Serializable data for a named set of blend shape key/value pairs, looked up linearly by key.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class BlendShapeWeight
{
    public string key;
    public float value;

    public BlendShapeWeight(string key, float value)
    {
        this.key = key;
        this.value = value;
    }
}

[Serializable]
public class BlendShapesSet
{
    public string key = "";
    public List<BlendShapeWeight> weights;

    /// <summary>
    /// Returns the first matching entry's value, or 0 when the key is absent.
    /// </summary>
    public float GetBlendShapeWeight(string key)
    {
        for (int i = 0; i < weights.Count; i++)
        {
            if (key == weights[i].key)
            {
                return weights[i].value;
            }
        }

        return 0;
    }

    /// <summary>
    /// Updates the first match in place and otherwise appends, so repeated calls for one key add no
    /// duplicates.
    /// </summary>
    public void SetBlendShapeWeight(string key, float value)
    {
        for (int i = 0; i < weights.Count; i++)
        {
            if (key == weights[i].key)
            {
                weights[i].value = value;
                return;
            }
        }
        weights.Add(new BlendShapeWeight(key, value));
    }
}
