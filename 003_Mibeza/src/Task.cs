/*
 * Wraps a TaskManager task state for a coroutine. Start, Stop, Pause and Unpause are forwarded to
 * it, and its finish is re-raised as Finished, passing the manual flag on.
 */
using System.Collections;

public class CoroutineTask
{
    public delegate void FinishedHandler(bool manual);
    public event FinishedHandler Finished;
    private TaskManager.TaskState task;
    public bool Running => task.Running;
    public bool Paused => task.Paused;

    public CoroutineTask(IEnumerator c, bool autoStart = true)
    {
        task = TaskManager.CreateTask(c);
        // The handler is attached before the optional auto start, so the wrapper is listening from
        // the first run.
        task.Finished += TaskFinished;
        if(autoStart) Start();
    }

    public void Start()
    {
        task.Start();
    }

    public void Stop()
    {
        task.Stop();
    }

    public void Pause()
    {
        task.Pause();
    }

    public void Unpause()
    {
        task.Unpause();
    }

    private void TaskFinished(bool manual)
    {
        if (Finished != null) Finished(manual);
    }
}
