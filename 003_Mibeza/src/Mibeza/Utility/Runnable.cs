using System.Collections;

namespace Mibeza.Utility
{
    /// <summary>
    /// Runs coroutines for code that is not a MonoBehaviour, on the task manager's persistent
    /// runner.
    /// </summary>
    public static class Runnable
    {
        public static CoroutineTask Run(IEnumerator routine)
        {
            return new CoroutineTask(routine);
        }
    }
}
