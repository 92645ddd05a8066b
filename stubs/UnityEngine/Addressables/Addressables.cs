// Stand-in for UnityEngine.AddressableAssets (engine stand-in): no content here, so every operation finishes at once; loads fail, download sizes are 0.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        static AsyncOperationHandle<T> Succeed<T>(T result)
        {
            return new AsyncOperationHandle<T>(new FinishedOperation { status = AsyncOperationStatus.Succeeded, result = result });
        }

        static AsyncOperationHandle<T> Fail<T>(object key)
        {
            return new AsyncOperationHandle<T>(new FinishedOperation { status = AsyncOperationStatus.Failed });
        }

        public static AsyncOperationHandle<IResourceLocator> InitializeAsync()
        {
            return Succeed<IResourceLocator>(null);
        }

        public static AsyncOperationHandle<List<IResourceLocator>> UpdateCatalogs(IEnumerable<string> catalogs = null, bool autoReleaseHandle = true)
        {
            return Succeed(new List<IResourceLocator>());
        }

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            return Fail<TObject>(key);
        }

        public static AsyncOperationHandle<SceneInstance> LoadSceneAsync(object key, LoadSceneMode loadMode = LoadSceneMode.Single, bool activateOnLoad = true, int priority = 100)
        {
            return Fail<SceneInstance>(key);
        }

        public static AsyncOperationHandle<long> GetDownloadSizeAsync(object key)
        {
            return Succeed(0L);
        }

        public static AsyncOperationHandle DownloadDependenciesAsync(object key, bool autoReleaseHandle = false)
        {
            return Succeed<object>(null);
        }

        public static AsyncOperationHandle<bool> ClearDependencyCacheAsync(object key, bool autoReleaseHandle = true)
        {
            return Succeed(true);
        }

        public static void Release<TObject>(TObject obj)
        {
            if (obj is AsyncOperationHandle handle)
            {
                handle.Release();
            }
        }

        public static void Release<TObject>(AsyncOperationHandle<TObject> handle)
        {
            handle.Release();
        }

        public static void Release(AsyncOperationHandle handle)
        {
            handle.Release();
        }
    }

    [Serializable]
    public class AssetReference
    {
        [SerializeField]
        string m_AssetGUID = "";

        AsyncOperationHandle m_Handle;

        public string AssetGUID => m_AssetGUID;

        public virtual bool RuntimeKeyIsValid()
        {
            return Guid.TryParseExact(m_AssetGUID, "N", out _);
        }

        public bool IsValid()
        {
            return m_Handle.IsValid();
        }

        public override string ToString()
        {
            return "[" + m_AssetGUID + "]";
        }
    }
}
