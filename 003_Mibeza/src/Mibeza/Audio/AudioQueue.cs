/*
 * Plays AudioInstances one after another. Add enqueues them and tracks the head as current and the
 * most recently added as last, so a crossfade can set last's fade-out. LateUpdate drives playback:
 * it starts a Waiting head on its own and, once the head reports Stopped, dequeues it and starts
 * the next. Next only stops the current instance, and the following LateUpdate advances. Stop also
 * clears the queue.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Mibeza.Audio
{
    public class AudioQueue : MonoBehaviour
    {
        private Queue<AudioInstance> queue;
        private AudioInstance current, last;
        
        /// <summary>
        /// The queue is created on first use. Current is set only when nothing is current, so
        /// adding to a playing queue leaves the playing instance in place.
        /// </summary>
        public AudioQueue Add(AudioInstance instance)
        {
            if(queue==null)
                queue = new Queue<AudioInstance>();
            
            queue.Enqueue(instance);
            if(current==null)
                current = queue.Peek();
            last = instance;

            return this; // Fluent approach so we can add multiple sounds inline
        }
        
        public AudioQueue Add(int soundID, float crossFadeTime = 0)
        {
            AudioInstance instance = AudioController.Instance.Create(soundID);
            instance.SetFadeInTime(crossFadeTime);

            // The previous last instance fades out over the same time the new one fades in. With
            // crossFadeTime 0 no fade-out is set.
            if(last!=null && crossFadeTime>0)
                last.SetFadeOutTime(crossFadeTime);
            
            Add(instance);
            return this;
        }

        public AudioQueue Clear()
        {
            if(queue!=null)
                queue.Clear();
            current = null;
            return this;
        }

        void Start()
        {
   
        }

        public void Play()
        {
            if(current!=null)
                current.Play();
        }

        public void Stop()
        {
            if(current!=null)
                current.Stop();
            Clear();
        }

        public void Next()
        {
            if(current!=null)
                current.Stop();
        }

        private void LateUpdate()
        {
            // AudioSources do immediate destroy, so this code compensates for that.
            if (queue != null && queue.Count > 0)
            {
                // When current reads as null while items remain, the head is dropped and the next
                // one peeked. This repeats until there is a usable head or the queue is empty.
                while (current == null && queue.Count > 0)
                {
                    queue.Dequeue();
                    current = queue.Count > 0 ? queue.Peek() : null;
                }

                if (current != null)
                {
                    // Any state other than Waiting or Stopped leaves the head alone, so the queue
                    // waits for it to finish.
                    switch (current.State)
                    {
                        case AudioInstance.Status.Waiting:
                            current.Play();
                            break;
                        case AudioInstance.Status.Stopped:
                            queue.Dequeue();

                            // Assign new current
                            current = queue.Count > 0 ? queue.Peek() : null;
                            if (current != null)
                                current.Play();
                            break;
                        default:
                            break;
                    }
                }
            }
        }
    }
}
