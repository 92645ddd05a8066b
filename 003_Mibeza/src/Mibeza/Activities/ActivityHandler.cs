/*
 * Defines the data contract an activity validates and the base component each activity prefab
 * carries. The machine calls SetData and SetState(Instantiated), then Initialise, which moves to
 * Initialised or Failed depending on ActivityData.IsValid, and then Run, which sets Running.
 * Destroying the GameObject sets Done.
 */
using UnityEngine;

namespace Mibeza.Activities
{
    public abstract class ActivityData
    {
        public abstract bool IsValid();
    }
    
    public class ActivityHandler : MonoBehaviour
    {
        public enum ActivityState
        {
            None,
            Instantiated,
            Initialised,
            Running,
            Done,
            Failed
        }
        
        public ActivityData data;
        public ActivityState activityState;

        public virtual void SetData(ActivityData data)
        {
            this.data = data; 
        }
        
        public void SetState(ActivityState activityState)
        {
            this.activityState = activityState;
        }
        
        public virtual void Initialise()
        {
            // SetData must have been called first, since a null data throws here.
            if (!data.IsValid())
            {
                SetState(ActivityState.Failed); 
                Debug.LogError("Data not set for prefab handler.");
                DashboardReporter.SetUserMetadata("Activity handler - data error", "ActivityData");
                return;
            }
            SetState(ActivityState.Initialised);
        }
        public virtual async void Run()
        {
            SetState(ActivityState.Running);
        }
        
        /// <summary>
        /// Setting Done here lets the machine's polling loop move on once the prefab is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            SetState(ActivityState.Done);
        }
    }
}
