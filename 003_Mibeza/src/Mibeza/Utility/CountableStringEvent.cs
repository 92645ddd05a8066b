/*
 * Wraps a string UnityEvent with a parallel list of listeners so callers can see and count who is
 * subscribed. Invoke calls the listeners from that list.
 */
using System.Collections.Generic;
using UnityEngine.Events;

namespace Mibeza.Utility
{
    public class CountableStringEvent
    {
        public List<UnityAction<string>> listeners { get; private set; }

        public CountableStringEvent()
        {
            listeners = new List<UnityAction<string>>();
            unityEvent = new InternalStringEvent();
        }

        InternalStringEvent unityEvent;

        public class InternalStringEvent : UnityEvent<string> { }

        public void AddListener(UnityAction<string> call)
        {
            listeners.Add(call);
            unityEvent.AddListener(call);
        }

        public void RemoveListener(UnityAction<string> call)
        {
            // List.Remove drops only the first match, so a listener that was added twice stays
            // subscribed once.
            listeners.Remove(call);
            unityEvent.RemoveListener(call);
        }

        public void Invoke(string str)
        {
            lock (listeners)
            {
                // Iterating a copy lets a listener add or remove listeners during Invoke without
                // breaking the loop.
                foreach (var l in listeners.ToArray())
                    l.Invoke(str);
            }
        }
    }
}
