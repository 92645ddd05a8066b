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
    public class InvalidKeyException : Exception
    {
        public InvalidKeyException(object key, Type type) : base("No Location found for Key=" + key + ", Type=" + type)
        {
            Key = key;
            Type = type;
        }

        public object Key { get; }
        public Type Type { get; }
    }

    public static class Addressables
    {
        public static IEnumerable<IResourceLocator> ResourceLocators => new IResourceLocator[0];

        static AsyncOperationHandle<T> Succeed<T>(T result)
        {
            return new AsyncOperationHandle<T>(new FinishedOperation { status = AsyncOperationStatus.Succeeded, result = result });
        }

        static AsyncOperationHandle<T> Fail<T>(object key)
        {
            return new AsyncOperationHandle<T>(new FinishedOperation { status = AsyncOperationStatus.Failed, exception = new InvalidKeyException(key is AssetReference r ? r.RuntimeKey : key, typeof(T)) });
        }

        public static AsyncOperationHandle<IResourceLocator> InitializeAsync()
        {
            return Succeed<IResourceLocator>(null);
        }

        public static AsyncOperationHandle<IResourceLocator> LoadContentCatalogAsync(string catalogPath, string providerSuffix = null)
        {
            return Fail<IResourceLocator>(catalogPath);
        }

        public static AsyncOperationHandle<List<string>> CheckForCatalogUpdates(bool autoReleaseHandle = true)
        {
            return Succeed(new List<string>());
        }

        public static AsyncOperationHandle<List<IResourceLocator>> UpdateCatalogs(IEnumerable<string> catalogs = null, bool autoReleaseHandle = true)
        {
            return Succeed(new List<IResourceLocator>());
        }

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            return Fail<TObject>(key);
        }

        public static AsyncOperationHandle<IList<TObject>> LoadAssetsAsync<TObject>(object key, Action<TObject> callback)
        {
            return Fail<IList<TObject>>(key);
        }

        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Transform parent = null, bool instantiateInWorldSpace = false, bool trackHandle = true)
        {
            return Fail<GameObject>(key);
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

        public static bool ReleaseInstance(GameObject instance)
        {
            return false;
        }
    }

    [Serializable]
    public class AssetReference
    {
        [SerializeField]
        string m_AssetGUID = "";

        AsyncOperationHandle m_Handle;

        public AssetReference()
        {
        }

        public AssetReference(string guid)
        {
            m_AssetGUID = guid;
        }

        public string AssetGUID => m_AssetGUID;
        public virtual object RuntimeKey => m_AssetGUID;

        public virtual bool RuntimeKeyIsValid()
        {
            return Guid.TryParseExact(m_AssetGUID, "N", out _);
        }

        public bool IsValid()
        {
            return m_Handle.IsValid();
        }

        public virtual AsyncOperationHandle<TObject> LoadAssetAsync<TObject>()
        {
            AsyncOperationHandle<TObject> handle = Addressables.LoadAssetAsync<TObject>(this);
            m_Handle = handle;
            return handle;
        }

        public virtual AsyncOperationHandle<GameObject> InstantiateAsync(Transform parent = null, bool instantiateInWorldSpace = false)
        {
            return Addressables.InstantiateAsync(this, parent, instantiateInWorldSpace);
        }

        public virtual AsyncOperationHandle<SceneInstance> LoadSceneAsync(LoadSceneMode loadMode = LoadSceneMode.Single, bool activateOnLoad = true, int priority = 100)
        {
            AsyncOperationHandle<SceneInstance> handle = Addressables.LoadSceneAsync(this, loadMode, activateOnLoad, priority);
            m_Handle = handle;
            return handle;
        }

        public virtual void ReleaseAsset()
        {
            m_Handle.Release();
            m_Handle = default;
        }

        public virtual void ReleaseInstance(GameObject obj)
        {
        }

        public override string ToString()
        {
            return "[" + m_AssetGUID + "]";
        }
    }
}
