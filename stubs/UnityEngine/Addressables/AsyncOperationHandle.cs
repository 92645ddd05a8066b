// Stand-in for UnityEngine.ResourceManagement's operation handles (engine stand-in): handles of operations that are already finished; yieldable and awaitable.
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
    }

    public struct AsyncOperationHandle : IEnumerator
    {
        internal readonly FinishedOperation m_Op;

        internal AsyncOperationHandle(FinishedOperation op)
        {
            m_Op = op;
        }

        public AsyncOperationStatus Status => m_Op?.status ?? AsyncOperationStatus.None;
        public object Result => m_Op?.result;
        public bool IsDone => m_Op != null;
        object IEnumerator.Current => Result;

        public bool IsValid()
        {
            return m_Op != null && !m_Op.released;
        }

        public DownloadStatus GetDownloadStatus()
        {
            return new DownloadStatus { IsDone = IsDone };
        }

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
