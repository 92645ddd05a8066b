/*
 * Holds serialized settings for a gizmo: its shape, an optional mesh, position and rotation
 * offsets, size, colour, and whether it draws only when selected.
 */
using UnityEngine;

[ExecuteInEditMode]
public class EasyGizmo : MonoBehaviour
{
    #region Private

    [SerializeField] Type type = Type.Sphere;
    [SerializeField] Mesh mesh;
    [SerializeField] Vector3 posOffset;
    [SerializeField] Vector3 rotOffset;
    [SerializeField] bool onSelected = true;
    [SerializeField] Vector3 size = Vector3.one;
    [SerializeField] Color color = Color.white;

    #endregion

    public enum Type
    {
        Sphere,
        Cube,
        Mesh
    }
}
