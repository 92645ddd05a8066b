using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Mibeza
{
    using Newtonsoft.Json;

    public class QueueBatchingHandler<T>
    {
        public delegate void QueueHandler(List<T> content);
        public delegate bool InternetReachableDelegate();

        // This will be used for persistent storage between sessions
        private const string EventQueuePlayerPrefsKey = "EVENTS_QUEUE";

        // Concurrent queue keeps reads and writes thread-safe.
        private ConcurrentQueue<T> memQueue = new ConcurrentQueue<T>();

        // Guards replacing memQueue against concurrent enqueues.
        private readonly object queueLock = new object();

        // Flush the queue contents after these many messages. It can be as low/high as you want. Remember your target platform memory constraints while setting this value though
        private float lastPostTime = 0;
        private int maxBatchSize = 10;
        private int maxQueueSize = 1000;
        private float updateTimeInSecs = 1f;

        private InternetReachableDelegate internetReachableDelegate;

        public QueueBatchingHandler(
            int updateTimeInSecs = 3,
            int maxBatchSize = 10,
            int maxQueueSize = 1000,
            InternetReachableDelegate internetReachableDelegate = null)
        {
            // The constructor default is 3 seconds, which overrides the field's 1.
            this.updateTimeInSecs = updateTimeInSecs;
            this.maxBatchSize = maxBatchSize;
            this.maxQueueSize = maxQueueSize;
            this.internetReachableDelegate = internetReachableDelegate;
        }

        // Try to read any enqueued data from previous sessions and append to current memQueue
        private void PrependPersistentQueueTo(ref ConcurrentQueue<T> outQueue)
        {
            // Stored events are loaded on every tick that passes the interval and are cleared from
            // storage once read.
            string json = SecurePlayerPrefs.GetString(EventQueuePlayerPrefsKey);

            if (string.IsNullOrEmpty(json))
                return;

            // Queue used to re-build elements in the correct order
            Queue<T> prependQueue = new Queue<T>(JsonConvert.DeserializeObject<IEnumerable<T>>(json).ToArray());

            // Now generate outQueue by concatenating:
            //      prependQueue + memQueue
            outQueue = new ConcurrentQueue<T>(prependQueue.Concat(memQueue));

            // Always remember to flush your saved stuff
            SecurePlayerPrefs.SetString(EventQueuePlayerPrefsKey, "");
            SecurePlayerPrefs.Save();
        }

        private static void SaveQueueToPersistentStorage(ConcurrentQueue<T> inQueue)
        {
            // Stores the memQueue in persistent storage. Same assumptions as previous method. Obviously
            // the two methods should match!
            string json = JsonConvert.SerializeObject(inQueue.ToList());

            SecurePlayerPrefs.SetString(EventQueuePlayerPrefsKey, json);
            SecurePlayerPrefs.Save();
        }

        public float UpdateTimeInSecs => updateTimeInSecs;

        public void ProcessQueue(QueueHandler queueHandler, float time)
        {
            // Throttles by caller-supplied time, so time must increase steadily, for example
            // Time.time.
            if (time < lastPostTime + updateTimeInSecs)
                return;

            lastPostTime = time;

            // First, let's read any data that might have been queued in a prev session
            lock (queueLock)
            {
                PrependPersistentQueueTo(ref memQueue);
            }

            // Decide how much of the data we'll send based on queue and batch size:
            int processCount = Mathf.Min(memQueue.Count, maxBatchSize);

            if (processCount <= 0)
                return;

            // Check no internet first then persist and return
            if ((internetReachableDelegate == null && Application.internetReachability == NetworkReachability.NotReachable)
                || (internetReachableDelegate != null && !internetReachableDelegate.Invoke()))
            {
                // Offline, the whole queue is saved and cleared; the next tick prepends it again.
                lock (queueLock)
                {
                    SaveQueueToPersistentStorage(memQueue);
                    // And clear the current queue
                    memQueue = new ConcurrentQueue<T>();
                }
                return;
            }

            List<T> buffer = new List<T>();

            // At most maxBatchSize items per tick. Example: 25 queued with batch 10 drains over 3
            // ticks.
            for (int i = 0; i < processCount; i++)
            {
                memQueue.TryDequeue(out var message);
                buffer.Add(message);
            }

            // Items are already dequeued, so a handler that fails to send loses this batch.
            queueHandler(buffer);
        }

        public bool Push(T obj)
        {
            // maxQueueSize limits only memory; storage restored from earlier sessions is not
            // limited.
            if (memQueue.Count >= maxQueueSize)
            {
                Debug.LogWarning("Queue overran - throwing away data!!");
                return false;
            }

            lock (queueLock)
            {
                memQueue.Enqueue(obj);
            }

            return true;
        }

        public int CurrentSize => memQueue.Count;
    }
}
