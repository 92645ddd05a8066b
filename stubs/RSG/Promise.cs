// Stand-in for the RSG promise library (as returned by RestClient): real settle/chain rules, synchronous once settled.
using System;
using System.Collections.Generic;
using System.Linq;

namespace RSG
{
    public enum PromiseState
    {
        Pending,
        Rejected,
        Resolved
    }

    public interface IPromise
    {
        IPromise Then(Action onResolved);
        IPromise Then(Func<IPromise> onResolved);
        IPromise<U> Then<U>(Func<IPromise<U>> onResolved);
        IPromise Catch(Action<Exception> onRejected);
        IPromise Finally(Action onComplete);
        void Done();
    }

    public interface IPromise<T>
    {
        IPromise Then(Action<T> onResolved);
        IPromise<U> Then<U>(Func<T, U> transform);
        IPromise<U> Then<U>(Func<T, IPromise<U>> onResolved);
        IPromise Then(Func<T, IPromise> onResolved);
        IPromise<T> Catch(Action<Exception> onRejected);
        IPromise<T> Finally(Action onComplete);
        void Done();
    }

    public class ExceptionEventArgs : EventArgs
    {
        public ExceptionEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }

    // Shared settle/listen machinery of both promise kinds.
    public abstract class PromiseBase<T>
    {
        private readonly List<Action> listeners = new List<Action>();
        protected T value;
        protected Exception error;

        public PromiseState CurState { get; private set; }

        protected void Settle(PromiseState state, T result, Exception ex)
        {
            if (CurState != PromiseState.Pending)
            {
                throw new InvalidOperationException("Promise is already " + CurState);
            }
            value = result;
            error = ex;
            CurState = state;
            var pending = listeners.ToArray();
            listeners.Clear();
            foreach (var listener in pending)
            {
                listener();
            }
        }

        public void Reject(Exception ex)
        {
            Settle(PromiseState.Rejected, default, ex ?? new Exception("Rejected"));
        }

        protected void Listen(Action listener)
        {
            if (CurState == PromiseState.Pending)
            {
                listeners.Add(listener);
            }
            else
            {
                listener();
            }
        }

        // Runs the success step with the settled value, or passes the rejection on.
        protected void Forward<P>(PromiseBase<P> next, Action<T> onResolved)
        {
            Listen(() =>
            {
                if (CurState == PromiseState.Rejected)
                {
                    next.Reject(error);
                    return;
                }
                try
                {
                    onResolved(value);
                }
                catch (Exception ex)
                {
                    next.Reject(ex);
                }
            });
        }

        protected static void Chain(Promise next, IPromise inner)
        {
            inner.Then(() => next.Resolve()).Catch(next.Reject);
        }

        protected static void Chain<P>(Promise<P> next, IPromise<P> inner)
        {
            inner.Then(v => next.Resolve(v)).Catch(next.Reject);
        }

        // Calls onRejected for a rejection; settles next like this promise (as resolved after a handled rejection).
        protected void Handle(Action<Exception> onRejected, Action<bool> settleNext, Action<Exception> rejectNext)
        {
            Listen(() =>
            {
                if (CurState == PromiseState.Resolved)
                {
                    settleNext(false);
                    return;
                }
                try
                {
                    onRejected(error);
                    settleNext(true);
                }
                catch (Exception ex)
                {
                    rejectNext(ex);
                }
            });
        }

        protected void Always(Action onComplete, Action passOn, Action<Exception> rejectNext)
        {
            Listen(() =>
            {
                try
                {
                    onComplete();
                }
                catch (Exception ex)
                {
                    rejectNext(ex);
                    return;
                }
                passOn();
            });
        }

        public void Done()
        {
            Listen(() =>
            {
                if (CurState == PromiseState.Rejected)
                {
                    Promise.ReportUnhandled(this, error);
                }
            });
        }
    }

    public class Promise : PromiseBase<bool>, IPromise
    {
        // Raised for rejections that reach Done() without a handler.
        public static event EventHandler<ExceptionEventArgs> UnhandledException;

        internal static void ReportUnhandled(object sender, Exception ex)
        {
            UnhandledException?.Invoke(sender, new ExceptionEventArgs(ex));
        }

        public void Resolve()
        {
            Settle(PromiseState.Resolved, true, null);
        }

        public static IPromise Resolved()
        {
            var p = new Promise();
            p.Resolve();
            return p;
        }

        public static IPromise Rejected(Exception ex)
        {
            var p = new Promise();
            p.Reject(ex);
            return p;
        }

        public static IPromise All(IEnumerable<IPromise> promises)
        {
            var list = promises.ToList();
            var all = new Promise();
            int left = list.Count;
            if (left == 0)
            {
                all.Resolve();
            }
            foreach (var p in list)
            {
                p.Then(() =>
                {
                    if (--left == 0 && all.CurState == PromiseState.Pending)
                    {
                        all.Resolve();
                    }
                }).Catch(ex =>
                {
                    if (all.CurState == PromiseState.Pending)
                    {
                        all.Reject(ex);
                    }
                });
            }
            return all;
        }

        public static IPromise All(params IPromise[] promises)
        {
            return All((IEnumerable<IPromise>)promises);
        }

        public IPromise Then(Action onResolved)
        {
            var next = new Promise();
            Forward(next, _ =>
            {
                onResolved();
                next.Resolve();
            });
            return next;
        }

        public IPromise Then(Func<IPromise> onResolved)
        {
            var next = new Promise();
            Forward(next, _ => Chain(next, onResolved()));
            return next;
        }

        public IPromise<U> Then<U>(Func<IPromise<U>> onResolved)
        {
            var next = new Promise<U>();
            Forward(next, _ => Chain(next, onResolved()));
            return next;
        }

        public IPromise Catch(Action<Exception> onRejected)
        {
            var next = new Promise();
            Handle(onRejected, _ => next.Resolve(), next.Reject);
            return next;
        }

        public IPromise Finally(Action onComplete)
        {
            var next = new Promise();
            Always(onComplete, () =>
            {
                if (CurState == PromiseState.Rejected)
                {
                    next.Reject(error);
                }
                else
                {
                    next.Resolve();
                }
            }, next.Reject);
            return next;
        }
    }

    public class Promise<T> : PromiseBase<T>, IPromise<T>
    {
        public void Resolve(T result)
        {
            Settle(PromiseState.Resolved, result, null);
        }

        public static IPromise<T> Resolved(T result)
        {
            var p = new Promise<T>();
            p.Resolve(result);
            return p;
        }

        public static IPromise<T> Rejected(Exception ex)
        {
            var p = new Promise<T>();
            p.Reject(ex);
            return p;
        }

        public static IPromise<IEnumerable<T>> All(IEnumerable<IPromise<T>> promises)
        {
            var list = promises.ToList();
            var results = new T[list.Count];
            var all = new Promise<IEnumerable<T>>();
            int left = list.Count;
            if (left == 0)
            {
                all.Resolve(results);
            }
            for (int i = 0; i < list.Count; i++)
            {
                int index = i;
                list[i].Then(v =>
                {
                    results[index] = v;
                    if (--left == 0 && all.CurState == PromiseState.Pending)
                    {
                        all.Resolve(results);
                    }
                }).Catch(ex =>
                {
                    if (all.CurState == PromiseState.Pending)
                    {
                        all.Reject(ex);
                    }
                });
            }
            return all;
        }

        public IPromise Then(Action<T> onResolved)
        {
            var next = new Promise();
            Forward(next, v =>
            {
                onResolved(v);
                next.Resolve();
            });
            return next;
        }

        public IPromise<U> Then<U>(Func<T, U> transform)
        {
            var next = new Promise<U>();
            Forward(next, v => next.Resolve(transform(v)));
            return next;
        }

        public IPromise<U> Then<U>(Func<T, IPromise<U>> onResolved)
        {
            var next = new Promise<U>();
            Forward(next, v => Chain(next, onResolved(v)));
            return next;
        }

        public IPromise Then(Func<T, IPromise> onResolved)
        {
            var next = new Promise();
            Forward(next, v => Chain(next, onResolved(v)));
            return next;
        }

        public IPromise<T> Catch(Action<Exception> onRejected)
        {
            var next = new Promise<T>();
            Handle(onRejected, handled => next.Resolve(handled ? default : value), next.Reject);
            return next;
        }

        public IPromise<T> Finally(Action onComplete)
        {
            var next = new Promise<T>();
            Always(onComplete, () =>
            {
                if (CurState == PromiseState.Rejected)
                {
                    next.Reject(error);
                }
                else
                {
                    next.Resolve(value);
                }
            }, next.Reject);
            return next;
        }
    }
}
