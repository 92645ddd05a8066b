/*
 * Draws a skeleton as gizmos in the scene view. The root gets a green cube, and every other
 * transform below it gets a white line to its parent and a small white cube.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ViewSkeleton : MonoBehaviour
{
    #region Public

    public Transform rootNode;
    public Transform[] childNodes;

    #endregion

    public void Reset()
    {
        // Clearing the list makes the next OnDrawGizmos repopulate it from rootNode.
        childNodes = null;
    }


    void OnDrawGizmos()
    {
        if (rootNode != null)
        {
            // Children are gathered only when the list is empty, so transforms added under the
            // root later are not drawn until Reset clears the cache.
            if (childNodes == null || childNodes.Length == 0)
            {
                PopulateChildren();
            }

            foreach (Transform child in childNodes)
            {
                if (child == rootNode)
                {
                    Gizmos.color = Color.green;
                    Gizmos.DrawCube(child.position, new Vector3(0.1f, 0.1f, 0.1f));
                }
                else
                {
                    Gizmos.color = Color.white;
                    Gizmos.DrawLine(child.position, child.parent.position);
                    Gizmos.DrawCube(child.position, new Vector3(0.02f, 0.02f, 0.02f));
                }

            }
        }
    }

    #region Custom Methods

    public void PopulateChildren()
    {
        // GetComponentsInChildren includes the root itself, which is why the draw loop checks for
        // the root and gives it the larger green cube.
        childNodes = rootNode.GetComponentsInChildren<Transform>();
    }

    #endregion
}
