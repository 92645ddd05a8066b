/*
 * Asset listing mouth shapes, each with the blend shape name suffix matched on the head mesh, a
 * jaw movement scale and a maximum blend shape scale.
 */
using UnityEngine;

[System.Serializable]
public class MouthShape
{
    public string blendshapeName;
    public float jawMovementScale = 1f;
    public float maxBlendShapeScale = 100f;
}

[CreateAssetMenu(fileName = "DefaultMouthShapes", menuName = "Mibeza/Mouthshapes", order = 1)]
public class MouthShapes : ScriptableObject
{
    [Header("Mouth shapes")]
    public MouthShape[] mouthShapes;
}
