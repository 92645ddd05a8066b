/*
 * Pushes value into the named float property of the assigned material every frame, in edit mode
 * too; Start and OnValidate cache the property hash and the null check that Update reads.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AnimatableMaterialProperities : MonoBehaviour
{
    [SerializeField]
    private Material material;

    [SerializeField]
    public string propertyID;

    public float value;

    private int hashedPropertyID;
    private bool ismaterialNotNull;

    void Start()
    {
        RefreshValues();
    }
    
    void OnValidate()
    {
        RefreshValues();
    }

    void RefreshValues()
    {
        hashedPropertyID = Shader.PropertyToID(propertyID);
        ismaterialNotNull = material != null;
    }

    private void Update()
    {
        if (ismaterialNotNull)
        {
            material.SetFloat(hashedPropertyID, value);
        }
    }
}
