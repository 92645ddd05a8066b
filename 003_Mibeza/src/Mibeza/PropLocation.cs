/*
 * Marks a scene point for a prop, reporting its GameObject's name as its path and drawing an
 * editor icon at its position.
 */
using UnityEngine;

namespace Mibeza
{
    
    public class PropLocation : MonoBehaviour
    {
        
        public virtual string GetPath()
        {
            return gameObject.name;
        }

        private void OnDrawGizmos()
        {
            Gizmos.DrawIcon(transform.position, "propholder.png");
        }
    }

    public class StaticPropLocation : PropLocation
    {

    }   
}
