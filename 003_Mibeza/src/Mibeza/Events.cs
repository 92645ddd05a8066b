/*
 * A type-keyed publish/subscribe bus. Each EventBase subclass maps to one multicast Action<T> in a
 * static dictionary. Subscribe and Unsubscribe combine and remove listeners, and Broadcast invokes
 * the delegate stored under typeof(T). Because the key is the static type T, broadcasting through
 * a base-typed variable reaches only the base type's listeners.
 */
using System;
using System.Collections.Generic;

namespace Mibeza
{
    public abstract class EventBase
    { }

    public class AvatarMovedSeatEvent : EventBase {
        public Avatars.Avatar avatar;
        public Avatars.AvatarSeat seat;
    }

    public class LLMPostResponseReceiveEvent : EventBase {
        public bool requestSuccessful;
    }

    public class ActivityEvent : EventBase
    {
        public Activity activity;
    }

    public static class EventsManager
    {
        private static readonly Dictionary<Type, Delegate> events = new Dictionary<Type, Delegate>();

        private static void Log(string message)
        {
        }

        // Raise an event
        public static void Broadcast<T>(T eventInstance) where T : EventBase
        {
            Type eventType = typeof(T);
            // A type that has never been subscribed has no entry, so broadcasting it does nothing.
            if(!events.TryGetValue(eventType, out Delegate eventDelegate))
            {
                return;
            }

            // Once every listener is removed the entry holds null, which fails this type test, so
            // nothing is invoked.
            if (eventDelegate is Action<T> typedEvent)
            {
                typedEvent?.Invoke(eventInstance);
            }

            Log($"Broadcasting event of type: {eventType.Name}");
        }

        // Subscribe to an event
        public static void Subscribe<T>(Action<T> listener) where T : EventBase
        {
            Type eventType = typeof(T);

            // Seeds a null entry so that the next line can combine; combining null with a listener
            // yields just that listener.
            events.TryAdd(eventType, null);

            events[eventType] = (Action<T>)events[eventType] + listener;
        }

        // Unsubscribe from an event
        public static void Unsubscribe<T>(Action<T> listener) where T : EventBase
        {
            Type eventType = typeof(T);

            if (events.ContainsKey(eventType))
            {
                // Removing the last listener leaves a null value under the key rather than
                // removing the key.
                events[eventType] = (Action<T>)events[eventType] - listener;
            }
        }

        public static void UnsubscribeAll()
        {
            // Drops the listeners of every event type at once.
            events.Clear();
        }
    }
}
