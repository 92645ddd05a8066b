using System.Collections;
using UnityEngine;

/// <summary>
/// Runs CoroutineTask coroutines on one hidden, persistent MonoBehaviour, so a task can start,
/// pause, resume and stop independently of the object that made it.
/// </summary>
public class TaskManager : MonoBehaviour
{
    /// <summary>
    /// One coroutine's run state. Finished is raised once, with manual true when Stop ended it.
    /// </summary>
    public class TaskState
    {
        public delegate void FinishedHandler(bool manual);
        public event FinishedHandler Finished;

        public bool Running => running;
        public bool Paused => paused;

        private readonly IEnumerator coroutine;
        private bool running;
        private bool paused;
        private bool stopped;

        public TaskState(IEnumerator c)
        {
            coroutine = c;
        }

        public void Start()
        {
            running = true;
            singleton.StartCoroutine(CallWrapper());
        }

        public void Stop()
        {
            stopped = true;
            running = false;
        }

        public void Pause()
        {
            paused = true;
        }

        public void Unpause()
        {
            paused = false;
        }

        /// <summary>
        /// Steps the coroutine itself so that Stop and Pause take effect at its next yield.
        /// </summary>
        private IEnumerator CallWrapper()
        {
            while (running)
            {
                if (paused)
                {
                    yield return null;
                }
                else if (coroutine != null && coroutine.MoveNext())
                {
                    yield return coroutine.Current;
                }
                else
                {
                    running = false;
                }
            }
            Finished?.Invoke(stopped);
        }
    }

    private static TaskManager singleton;

    public static TaskState CreateTask(IEnumerator coroutine)
    {
        if (singleton == null)
        {
            GameObject go = new GameObject("TaskManager");
            DontDestroyOnLoad(go);
            singleton = go.AddComponent<TaskManager>();
        }
        return new TaskState(coroutine);
    }
}
