/*
 * Wraps a callback-style promise function as a Task. The function gets null plus success and error
 * callbacks that complete a TaskCompletionSource, and a synchronous throw faults the task. A
 * second completion call would make SetResult or SetException throw.
 */
using System;
using System.Threading.Tasks;

namespace Mibeza
{
    public static class PromiseToTask
    {
        public static Task<T> AsTask<T>(
            Func<object, Action<T>, Action<Exception>, object> promiseFunction)
        {
            TaskCompletionSource<T> tcs = new TaskCompletionSource<T>();
 
            try
            {
                promiseFunction(null, result =>
                {
                    tcs.SetResult(result);
                }, error =>
                {
                    tcs.SetException(error);
                });
            }
            catch (System.Exception ex)
            {
                tcs.SetException(ex);
            }
 
            return tcs.Task;
        }
    }
}
