// Stand-in for UnityEngine.ResourceManagement's operation handles (engine stand-in): handles of operations that are finished, or that finish on a given frame (a download, with its bytes); yieldable and awaitable.
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using UnityEngine.SceneManagement;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None,
        Succeeded,
        Failed
    }

    public struct DownloadStatus
    {
        public long TotalBytes;
        public long DownloadedBytes;
        public bool IsDone;

        public float Percent => TotalBytes > 0 ? DownloadedBytes / (float)TotalBytes : (IsDone ? 1f : 0f);
    }

    internal sealed class FinishedOperation
    {
        public AsyncOperationStatus status;
        public object result;
        public bool released;
        // A download: its bytes, and the frame on which it finishes (then onDone runs once).
        public long bytes;
        public int doneFrame;
        public Action onDone;

        public bool Done
        {
            get
            {
                // The download's onDone work, which writes it to the cache, runs only when Done is
                // first read on or after doneFrame, so nothing reaches the cache unless something
                // polls the handle; Unity finishes a download without being polled.
                if (Time.frameCount < doneFrame)
                {
                    return false;
                }
                Action done = onDone;
                onDone = null;
                done?.Invoke();
                return true;
            }
        }

        public float Progress => doneFrame == 0 ? 1f : Mathf.Clamp01(1f - (doneFrame - Time.frameCount) / (float)UnityEngine.AddressableAssets.Addressables.DownloadFrames);
    }

    public struct AsyncOperationHandle : IEnumerator
    {
        internal readonly FinishedOperation m_Op;

        internal AsyncOperationHandle(FinishedOperation op)
        {
            m_Op = op;
        }

        public AsyncOperationStatus Status => m_Op != null && m_Op.Done ? m_Op.status : AsyncOperationStatus.None;
        public object Result => m_Op?.result;
        public bool IsDone => m_Op != null && m_Op.Done;
        object IEnumerator.Current => Result;

        public bool IsValid()
        {
            return m_Op != null && !m_Op.released;
        }

        public DownloadStatus GetDownloadStatus()
        {
            long total = m_Op?.bytes ?? 0L;
            return new DownloadStatus { TotalBytes = total, DownloadedBytes = (long)(total * (m_Op?.Progress ?? 0f)), IsDone = IsDone };
        }

        /// <summary>
        /// This only sets a flag: Result, Status and IsDone still read the operation afterwards,
        /// whereas Unity throws when a released handle is used.
        /// </summary>
        public void Release()
        {
            if (m_Op != null)
            {
                m_Op.released = true;
            }
        }

        bool IEnumerator.MoveNext()
        {
            return !IsDone;
        }

        void IEnumerator.Reset()
        {
        }
    }

    public struct AsyncOperationHandle<TObject> : IEnumerator
    {
        internal readonly FinishedOperation m_Op;

        internal AsyncOperationHandle(FinishedOperation op)
        {
            m_Op = op;
        }

        public AsyncOperationStatus Status => m_Op?.status ?? AsyncOperationStatus.None;
        public TObject Result => m_Op?.result is TObject t ? t : default;
        public bool IsDone => m_Op != null;
        public float PercentComplete => IsDone ? 1f : 0f;
        public Task<TObject> Task => System.Threading.Tasks.Task.FromResult(Result);
        object IEnumerator.Current => Result;

        public static implicit operator AsyncOperationHandle(AsyncOperationHandle<TObject> handle)
        {
            return new AsyncOperationHandle(handle.m_Op);
        }

        public void Release()
        {
            ((AsyncOperationHandle)this).Release();
        }

        bool IEnumerator.MoveNext()
        {
            return !IsDone;
        }

        void IEnumerator.Reset()
        {
        }
    }
}

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    public struct SceneInstance
    {
        public Scene Scene { get; internal set; }
    }
}

namespace UnityEngine.AddressableAssets.ResourceLocators
{
    public interface IResourceLocator
    {
    }
}
