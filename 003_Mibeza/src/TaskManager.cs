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
        public event CoroutineTask.FinishedHandler Finished;

        public bool Running { get; private set; }
        public bool Paused { get; private set; }

        private readonly IEnumerator coroutine;
        private bool stopped;

        public TaskState(IEnumerator c)
        {
            coroutine = c;
        }

        public void Start()
        {
            Running = true;
            singleton.StartCoroutine(CallWrapper());
        }

        public void Stop()
        {
            stopped = true;
            Running = false;
        }

        public void Pause()
        {
            Paused = true;
        }

        public void Unpause()
        {
            Paused = false;
        }

        /// <summary>
        /// Steps the coroutine itself so that Stop and Pause take effect at its next yield.
        /// </summary>
        private IEnumerator CallWrapper()
        {
            while (Running)
            {
                if (Paused)
                {
                    yield return null;
                }
                else if (coroutine != null && coroutine.MoveNext())
                {
                    yield return coroutine.Current;
                }
                else
                {
                    Running = false;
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
