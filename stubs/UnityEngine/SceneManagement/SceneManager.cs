// Stand-in for UnityEngine.SceneManagement (engine stand-in): a record of loaded scenes and their events; a build scene's content comes from the loader the host registers for it.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        internal int m_Handle;

        internal Scene(int handle)
        {
            m_Handle = handle;
        }

        public string name => SceneManager.Find(m_Handle)?.name;
        public bool isLoaded => SceneManager.Find(m_Handle) != null;

        public bool IsValid()
        {
            return SceneManager.Find(m_Handle) != null;
        }

        public GameObject[] GetRootGameObjects()
        {
            // A scene that is not loaded gives an empty array in this stub, whereas Unity throws
            // an ArgumentException.
            return SceneManager.Roots(m_Handle);
        }

        public static bool operator ==(Scene a, Scene b)
        {
            return a.m_Handle == b.m_Handle;
        }

        public static bool operator !=(Scene a, Scene b)
        {
            return a.m_Handle != b.m_Handle;
        }

        public override bool Equals(object other)
        {
            return other is Scene s && s.m_Handle == m_Handle;
        }

        public override int GetHashCode()
        {
            return m_Handle;
        }
    }

    public static class SceneManager
    {
        internal class Record
        {
            public int handle;
            public string name;
        }

        static readonly List<Record> s_Loaded = new List<Record> { new Record { handle = 1, name = "Main" } };
        static readonly Dictionary<GameObject, int> s_Moved = new Dictionary<GameObject, int>();
        static readonly Dictionary<int, Action> s_BuildScenes = new Dictionary<int, Action>();
        static int s_NextHandle = 2;
        static int s_Active = 1;

        // Stand-in only: the host's loader that builds the objects of a build scene, run when the scene loads.
        public static void RegisterBuildScene(int buildIndex, Action load)
        {
            s_BuildScenes[buildIndex] = load;
        }

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        internal static Record Find(int handle)
        {
            return s_Loaded.Find(r => r.handle == handle);
        }

        internal static GameObject[] Roots(int handle)
        {
            List<GameObject> roots = new List<GameObject>();
            if (Find(handle) == null)
            {
                return roots.ToArray();
            }
            foreach (GameObject go in Object.FindObjectsOfType<GameObject>(true))
            {
                if (go.transform.parent == null && !go.m_DontDestroy && (s_Moved.TryGetValue(go, out int h) ? h : s_Active) == handle)
                {
                    roots.Add(go);
                }
            }
            return roots.ToArray();
        }

        public static Scene GetActiveScene()
        {
            return new Scene(s_Active);
        }

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.IsValid())
            {
                return false;
            }
            Scene previous = GetActiveScene();
            // Objects made so far stay in the scene that was active when they were made.
            foreach (GameObject go in Roots(s_Active))
            {
                s_Moved[go] = s_Active;
            }
            s_Active = scene.m_Handle;
            if (previous != scene)
            {
                activeSceneChanged?.Invoke(previous, scene);
            }
            return true;
        }

        public static Scene GetSceneByName(string name)
        {
            Record r = s_Loaded.Find(x => x.name == name);
            return new Scene(r?.handle ?? 0);
        }

        public static void LoadScene(string sceneName)
        {
            LoadScene(sceneName, LoadSceneMode.Single);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            // This loads at once, unlike Unity, which loads in the next frame. A name other than
            // Main gets build index -1, so no registered loader builds anything for it.
            Load(sceneName, sceneName == "Main" ? 0 : -1, mode);
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            LoadScene(sceneBuildIndex, LoadSceneMode.Single);
        }

        // As in the engine, the load happens at the start of the next frame: the scene's objects (but those marked DontDestroyOnLoad) are destroyed, then the registered loader builds the new ones.
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode)
        {
            EngineLoop.Post(() => Load(sceneBuildIndex == 0 ? "Main" : "Scene" + sceneBuildIndex, sceneBuildIndex, mode));
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            // This unloads at once and returns an operation that is already done. Unity unloads
            // over later frames and refuses to unload the last loaded scene, which this stub
            // removes as well.
            Unload(Find(scene.m_Handle));
            return Done();
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go != null && scene.IsValid())
            {
                s_Moved[go] = scene.m_Handle;
            }
        }

        // Stand-in only: a scene loaded by Addressables.LoadSceneAsync is recorded the same way.
        internal static Scene Load(string name, int buildIndex, LoadSceneMode mode, Action build = null)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (Record old in s_Loaded.ToArray())
                {
                    Unload(old);
                }
            }
            Record r = new Record { handle = s_NextHandle++, name = name };
            s_Loaded.Add(r);
            Scene scene = new Scene(r.handle);
            Scene previous = GetActiveScene();
            // The scene is made active while its loader runs, and an additive load then makes the
            // previous scene active again. So activeSceneChanged fires twice here, though an
            // additive load in Unity leaves the active scene alone.
            SetActiveScene(scene);
            if (build != null || s_BuildScenes.TryGetValue(buildIndex, out build))
            {
                build();
            }
            if (mode != LoadSceneMode.Single)
            {
                foreach (GameObject go in Roots(r.handle))
                {
                    s_Moved[go] = r.handle;
                }
                SetActiveScene(previous);
            }
            sceneLoaded?.Invoke(scene, mode);
            return scene;
        }

        static void Unload(Record r)
        {
            if (r == null)
            {
                return;
            }
            Scene scene = new Scene(r.handle);
            foreach (GameObject go in Roots(r.handle))
            {
                Object.DestroyImmediate(go);
            }
            s_Loaded.Remove(r);
            foreach (KeyValuePair<GameObject, int> moved in new List<KeyValuePair<GameObject, int>>(s_Moved))
            {
                if (moved.Value == r.handle)
                {
                    s_Moved.Remove(moved.Key);
                }
            }
            if (s_Active == r.handle && s_Loaded.Count > 0)
            {
                s_Active = s_Loaded[0].handle;
            }
            sceneUnloaded?.Invoke(scene);
        }

        static AsyncOperation Done()
        {
            return new DoneOperation();
        }

        sealed class DoneOperation : AsyncOperation
        {
            public DoneOperation()
            {
                SetDone();
            }
        }
    }
}
