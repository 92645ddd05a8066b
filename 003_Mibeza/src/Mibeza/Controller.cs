using UnityEngine;
using UnityEngine.UI;

namespace Mibeza
{
    /// <summary>
    /// Base controller that initialises itself and applies updates
    /// in response to activity events.
    /// </summary>
    public class Controller : MonoBehaviour
    {
        /// <summary>
        /// Both are no-ops by default; subclasses override what they need.
        /// </summary>
        public virtual void UpdateState(ActivityEvent activityEvent) { }
        public virtual void Init() { }
    }
}
