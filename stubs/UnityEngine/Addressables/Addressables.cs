// Stand-in for UnityEngine.AddressableAssets (engine stand-in): serves what the host registers (stand-in only: Register, RegisterScene, RegisterDownload), each load a fresh copy; loads of other keys fail. A key registered with a download size is not on the device until downloaded: its download takes DownloadFrames frames and is then kept in the cache folder under persistentDataPath; every other operation finishes at once.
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
        static readonly Dictionary<string, long> s_Sizes = new Dictionary<string, long>();

        // Stand-in only: how many frames a download takes.
        public const int DownloadFrames = 90;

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

        // Stand-in only: the content behind this key is not on the device until downloaded, and its download is this many bytes.
        public static void RegisterDownload(string key, long bytes)
        {
            s_Sizes[key] = bytes;
        }

        static string KeyOf(object key)
        {
            return key is AssetReference reference ? reference.AssetGUID : key as string;
        }

        // The keys of a key, an AssetReference or a list of them.
        static IEnumerable<string> KeysOf(object key)
        {
            if (key is IEnumerable list && !(key is string))
            {
                foreach (object item in list)
                {
                    foreach (string k in KeysOf(item))
                    {
                        yield return k;
                    }
                }
            }
            else if (KeyOf(key) is string found)
            {
                yield return found;
            }
        }

        static string CachePath(string key)
        {
            return System.IO.Path.Combine(Application.persistentDataPath, "AddressablesCache", key);
        }

        // Bytes still to download for the key: its registered size unless its download is in the cache.
        static long SizeOf(string key)
        {
            return s_Sizes.TryGetValue(key, out long bytes) && !System.IO.File.Exists(CachePath(key)) ? bytes : 0L;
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

        // Unloads the scene that the handle loaded and releases the handle.
        public static AsyncOperationHandle<SceneInstance> UnloadSceneAsync(AsyncOperationHandle<SceneInstance> handle, bool autoReleaseHandle = true)
        {
            SceneManager.UnloadSceneAsync(handle.Result.Scene);
            handle.Release();
            return Succeed(handle.Result);
        }

        public static AsyncOperationHandle<long> GetDownloadSizeAsync(object key)
        {
            long bytes = 0L;
            foreach (string k in KeysOf(key))
            {
                bytes += SizeOf(k);
            }
            return Succeed(bytes);
        }

        // Runs over DownloadFrames frames when something is to download, then puts the keys in the cache.
        public static AsyncOperationHandle DownloadDependenciesAsync(object key, bool autoReleaseHandle = false)
        {
            var keys = new List<string>();
            long bytes = 0L;
            foreach (string k in KeysOf(key))
            {
                keys.Add(k);
                bytes += SizeOf(k);
            }
            if (bytes == 0L)
            {
                return Succeed<object>(null);
            }
            return new AsyncOperationHandle(new FinishedOperation
            {
                status = AsyncOperationStatus.Succeeded,
                bytes = bytes,
                doneFrame = Time.frameCount + DownloadFrames,
                onDone = () =>
                {
                    foreach (string k in keys)
                    {
                        System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(CachePath(k)));
                        System.IO.File.WriteAllText(CachePath(k), bytes.ToString());
                    }
                }
            });
        }

        public static AsyncOperationHandle<bool> ClearDependencyCacheAsync(object key, bool autoReleaseHandle = true)
        {
            foreach (string k in KeysOf(key))
            {
                System.IO.File.Delete(CachePath(k));
            }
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

        public void ReleaseAsset()
        {
            m_Handle.Release();
            m_Handle = default;
        }

        public override string ToString()
        {
            return "[" + m_AssetGUID + "]";
        }
    }
}
