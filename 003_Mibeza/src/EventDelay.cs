/*
 * Fires a named UnityEvent after the delay set for that name. Each call starts its own coroutine,
 * so overlapping calls each fire once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class EventDelay : MonoBehaviour
{
    [SerializeField] bool debug;
    
    [System.Serializable]
    public class EventInfo
    {
        public string ID;
        public float delay;
        public UnityEvent onDelayComplete = new UnityEvent();
    }

    public List<EventInfo> events = new List<EventInfo>();

    public void CallDelayedEvent(string id)
    {
        StartCoroutine(DelayedEvent(id));
    }

    /// <summary>
    /// Looks up the first entry whose ID matches. The wait uses scaled time, and the coroutine
    /// stops if this object is deactivated.
    /// </summary>
    IEnumerator DelayedEvent(string id)
    {
        EventInfo info = events.Find(x => x.ID == id);
        yield return new WaitForSeconds(info.delay);

        info.onDelayComplete.Invoke();
        
        if (debug)
        {
            Debug.Log("EventDelay: " + id + " event called");
        }
    }
}
