/*
 * Resolves a viseme influence index to a blend shape set index by looking up the set name in
 * influenceToBlendshapeMap and passing it to the inherited name lookup.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "MouthBlendshapeSetGroup", menuName = "Mibeza/Mouth Blend Shapes", order = 1)]
public class MouthBlendShapesSetGroup : BlendShapesSetGroup
{
    public string[] influenceToBlendshapeMap;

    public int GetBlendshapeSetFromInfluence(int i)
    {
        return GetBlendShapeSetIndex(influenceToBlendshapeMap[i]);
    }
}
