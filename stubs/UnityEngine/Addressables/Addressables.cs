// Stand-in for UnityEngine.AddressableAssets (engine stand-in): serves what the host registers (stand-in only: Register, RegisterScene), each load a fresh copy; every operation finishes at once, loads of other keys fail, download sizes are 0.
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
        static readonly Dictionary<string, Func<Object>> s_Assets = new Dictionary<string, Func<Object>>();
        static readonly Dictionary<string, Action> s_Scenes = new Dictionary<string, Action>();

        // Stand-in only: the content behind a key (an AssetReference's GUID or an address); each load calls it again.
        public static void Register(string key, Func<Object> load)
        {
            s_Assets[key] = load;
        }

        // Stand-in only: the loader that builds a scene's objects when the scene at this key loads.
        public static void RegisterScene(string key, Action build)
        {
            s_Scenes[key] = build;
        }

        static string KeyOf(object key)
        {
            return key is AssetReference reference ? reference.AssetGUID : key as string;
        }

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
            string found = KeyOf(key);
            if (found != null && s_Assets.TryGetValue(found, out Func<Object> load) && load() is TObject asset)
            {
                return Succeed(asset);
            }
            return Fail<TObject>(key);
        }

        public static AsyncOperationHandle<SceneInstance> LoadSceneAsync(object key, LoadSceneMode loadMode = LoadSceneMode.Single, bool activateOnLoad = true, int priority = 100)
        {
            string found = KeyOf(key);
            if (found != null && s_Scenes.TryGetValue(found, out Action build))
            {
                return Succeed(new SceneInstance { Scene = SceneManager.Load(found, -1, loadMode, build) });
            }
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

        public AssetReference()
        {
        }

        public AssetReference(string guid)
        {
            m_AssetGUID = guid;
        }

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
