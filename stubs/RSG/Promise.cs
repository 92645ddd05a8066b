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
        IPromise Catch(Action<Exception> onRejected);
    }

    public interface IPromise<T>
    {
        IPromise Then(Action<T> onResolved);
        IPromise<U> Then<U>(Func<T, U> transform);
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
                // Settling a promise twice throws InvalidOperationException in this stub; the RSG
                // library throws its own PromiseStateException.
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
            // A rejection with no listener is only stored here, so it goes unnoticed; RSG also
            // reports it through its static UnhandledException event, which this stub lacks.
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
    }

    public class Promise : PromiseBase<bool>, IPromise
    {
        public void Resolve()
        {
            Settle(PromiseState.Resolved, true, null);
        }

        public IPromise Catch(Action<Exception> onRejected)
        {
            var next = new Promise();
            Handle(onRejected, _ => next.Resolve(), next.Reject);
            return next;
        }
    }

    public class Promise<T> : PromiseBase<T>, IPromise<T>
    {
        public void Resolve(T result)
        {
            Settle(PromiseState.Resolved, result, null);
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
    }
}
