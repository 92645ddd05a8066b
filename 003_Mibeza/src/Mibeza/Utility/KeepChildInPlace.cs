using UnityEngine;

namespace Mibeza.Utility
{
    /// <summary>A helper script to keep the child transform of an object placed accurately.
    /// 
    /// This fixes issues where a ground attached to a fan hat would travel along during a slide. 
    /// </summary>
    public class KeepChildInPlace : MonoBehaviour
    {
        [SerializeField] Transform childTransform;
        Vector3 globalPosition;

        void Start()
        {
            // With no child there is nothing to hold, so the component removes itself.
            if (childTransform == null)
            {
                Destroy(this);
                return;
            }

            globalPosition = childTransform.position;
        }

        void Update() 
        {
            // Shifts this object back by the child's drift from its start position. If the child
            // drifted +0.2 on x, this object moves -0.2 on x.
            transform.position = transform.position + (globalPosition - childTransform.position);
        }
    }
}
