/*
 * Replaces the current scene by tearing down its objects in stages and loading the next scene
 * asynchronously, reporting a 0–1 progress value along the way. LoadScene records the target and
 * starts Loading, which snapshots every root object outside the loader's own hierarchy into GOMeta
 * trees. It then runs DestroyObjects, UnloadAssets, LoadSceneAsync and Postprocess in turn. The
 * scene load is held back from activating, so the new scene appears only when ActivateScene runs,
 * either after a one-second real-time delay or when a caller invokes it. Init must run first,
 * because every static member reads the instance it finds.
 */
using Game;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UsefulBase;

namespace Loading
{
    [System.Serializable]
    public class SceneLoader : MonoBehaviour
    {
        private const float PROGRESSLIMIT = 1f;
        /// <summary>
        /// Priority given to both the unload and the scene load operations.
        /// </summary>
        private const int ASOPPRIORITY = 1000;
        /// <summary>
        /// Most objects destroyed per frame in each destroy phase.
        /// </summary>
        private const int DESTROY_AT_ONCE = 1000;

        public int hierarchyLevel = 1;
        /// <summary>
        /// Name fragments. Any object whose name contains one of them is destroyed only after the
        /// new scene has loaded, and so are all its ancestors.
        /// </summary>
        public string[] destroyAfterLoading;

        private static SceneLoader _instance = null;

        /// <summary>
        /// Both identifiers are kept in step through DataBase lookups, and _sceneIDType picks which
        /// one LoadLevelAsync receives.
        /// </summary>
        private int         _sceneInt             = -1;
        private string      _sceneString          = string.Empty;
        private Transform   _root                 = null;
        private LoadingState _loadingState         = LoadingState.NotLoading;
        private SceneIDType _sceneIDType          = SceneIDType.Int;
        private bool        _activateSceneOnFinished = true;
        /// <summary>
        /// Holds the unload operation first, then the scene load operation that ActivateScene
        /// releases.
        /// </summary>
        private AsyncOperation _asop              = null;
        private float       _loadingProgress      = 0f;

        /// <summary>
        /// Root trees of the old scene, built at the start of Loading and dropped before the forced
        /// collection.
        /// </summary>
        private List<GOMeta> goMeta               = null;

        public delegate void OnFinishedDelegate();
        /// <summary>
        /// Called once when loading finishes, before scene activation, and then cleared, so it must
        /// be set again for each load.
        /// </summary>
        public OnFinishedDelegate onFinishedCallback = null;

        /// <summary>
        /// Decides whether an object goes in the first destroy pass or after the new scene has
        /// loaded.
        /// </summary>
        public enum DestroyMoment
        {
            OnDestroyObjects,
            OnPostprocess
        }

        /// <summary>
        /// Snapshot of one object and its subtree, built recursively so both destroy passes can
        /// walk the tree while objects are being removed.
        /// </summary>
        public class GOMeta
        {
            public GOMeta parent;
            public GameObject gameObject;
            public GOMeta[] children;
            public DestroyMoment destroyMoment;

            /// <summary>
            /// The first name match marks this node OnPostprocess and pushes that moment up the
            /// parent chain, since destroying an ancestor in the first pass would take the marked
            /// child with it.
            /// </summary>
            public GOMeta(GOMeta parent, GameObject gameObject, string[] destroyOnPostprocessNames, GameObject[] dontAdd)
            {
                this.gameObject = gameObject;
                this.parent = parent;

                destroyMoment = DestroyMoment.OnDestroyObjects;
                for(int i = 0; i < destroyOnPostprocessNames.Length; ++i)
                {
                    if(gameObject.name.Contains(destroyOnPostprocessNames[i]))
                    {
                        destroyMoment = DestroyMoment.OnPostprocess;
                        SetDestroyMomentToParent(DestroyMoment.OnPostprocess);
                        break;
                    }
                }

                var trans = gameObject.transform;
                var count = trans.childCount;
                // Sized to all children; a child found in dontAdd leaves its slot null.
                children = new GOMeta[count];
                for(int i = 0; i < count; ++i)
                {
                    var child = trans.GetChild(i).gameObject;

                    // Do not add current object if it on add list
                    var add = true;
                    foreach(var go in dontAdd)
                    {
                        if(child == go)
                        {
                            add = false;
                            break;
                        }
                    }

                    if(!add)
                        continue;

                    children[i] = new GOMeta(this, child, destroyOnPostprocessNames, dontAdd);
                }
            }

            /// <summary>
            /// Stops at the first ancestor that already holds the moment, because that ancestor's
            /// own chain was set when it was marked.
            /// </summary>
            public void SetDestroyMomentToParent(DestroyMoment destroyMoment)
            {
                if(parent == null)
                    return;

                if(parent.destroyMoment == destroyMoment)
                    return;

                parent.destroyMoment = destroyMoment;
                parent.SetDestroyMomentToParent(destroyMoment);
            }

            /// <summary>
            /// Post-order walk: children are added before their parent, so each object lands ahead
            /// of its ancestors. A node whose object is already gone is skipped together with its
            /// whole subtree.
            /// </summary>
            public void ToList(DestroyMoment destroyState, ref List<GOMeta> list)
            {
                if(gameObject == null)
                    return;

                var count = children.Length;
                for(int i = 0; i < count; ++i)
                    children[i].ToList(destroyState, ref list);

                if(destroyMoment != destroyState)
                    return;

                list.Add(this);
            }

            public void DeactivateAllBehaviours()
            {
                if(gameObject == null)
                    return;

                var behaviours = gameObject.GetComponents<MonoBehaviour>();
                for(int i = 0; i < behaviours.Length; ++i)
                {
                    if(behaviours[i] == null)
                        return;

                    behaviours[i].enabled = false;
                }
            }

            public void DeactivateGameObject()
            {
                if(gameObject == null)
                    return;

                gameObject.SetActive(false);
            }

            /// <summary>
            /// Nulling the reference makes later ToList and Deactivate calls skip this node.
            /// </summary>
            public void DestroyGameObject()
            {
                Destroy(gameObject);
                gameObject = null;
            }
        }

        public static SceneLoader instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Static shortcut to the current progress, from 0 at the start to 1 after Postprocess.
        /// </summary>
        public static float progress
        {
            get
            {
                return instance._loadingProgress;
            }
        }

        /// <summary>
        /// Resets progress and activation, and sets the remembered scene to the level now loaded;
        /// the loading state is left unchanged.
        /// </summary>
        public static void Init(Transform root)
        {
            _instance = FindObjectOfType<SceneLoader>();

            instance._root               = root;
            instance._loadingProgress    = 0f;

            instance._sceneIDType           = SceneIDType.Int;
            instance._sceneInt              = Application.loadedLevel;
            instance._sceneString           = Application.loadedLevelName;
            instance._activateSceneOnFinished = true;

            instance._asop = null;

        }

        public static void Cleanup()
        {
            _instance = null;
        }

        public static SceneIDType LastSceneIDType
        {
            get { return instance._sceneIDType; }
        }

        public static string LastSceneName
        {
            get { return instance._sceneString; }
        }

        public static int LastSceneId
        {
            get { return instance._sceneInt; }
        }

        /// <summary>
        /// True in every state except NotLoading, including Finished and ErrorOccured.
        /// </summary>
        public static bool IsLoading()
        {
            return instance._loadingState != LoadingState.NotLoading;
        }

        public static bool IsNotLoading()
        {
            return instance._loadingState == LoadingState.NotLoading;
        }

        public static bool IsFinished()
        {
            return instance._loadingState == LoadingState.Finished;
        }

        public static bool IsFailed()
        {
            return instance._loadingState == LoadingState.ErrorOccured;
        }

        /// <summary>
        /// A second call while a load is running, or while a loaded scene waits for ActivateScene,
        /// is ignored.
        /// </summary>
        public static void LoadScene(string sceneName, bool activateSceneOnFinished)
        {
            if(instance._loading != null || instance._loadingState == LoadingState.Finished)
                return;

            instance._sceneIDType     = SceneIDType.String;
            // Keeps the index in step with the name, while this overload passes the name to
            // LoadLevelAsync.
            instance._sceneInt        = DataBase.SceneNameToId(sceneName);
            instance._sceneString     = sceneName;
            instance._activateSceneOnFinished = activateSceneOnFinished;

            instance._loading = instance.StartCoroutine(instance.Loading());
        }

        public static void LoadScene(int sceneIndex, bool activateSceneOnFinished)
        {
            if(instance._loading != null || instance._loadingState == LoadingState.Finished)
                return;

            instance._sceneIDType     = SceneIDType.Int;
            instance._sceneString     = DataBase.SceneIdToName(sceneIndex);
            instance._sceneInt        = sceneIndex;
            instance._activateSceneOnFinished = activateSceneOnFinished;

            instance._loading = instance.StartCoroutine(instance.Loading());
        }

        public static void Reload()
        {
            // Reloads the current level by index and activates it once it has loaded.
            LoadScene(Application.loadedLevel, true);
        }

        private Coroutine _loading;
        /// <summary>
        /// Each phase gets a slice of the progress range: 0–0.85 destroying, up to 0.9 unloading,
        /// up to 0.99 loading, up to 1 postprocessing. After each phase an ErrorOccured state ends
        /// the run and clears _loading, so LoadScene accepts a new request.
        /// </summary>
        IEnumerator Loading()
        {
            LogMemoryInfo("Loading: Start");

            _loadingProgress = 0f;
            UIDrawCall.ReleaseAll();
            List<GameObject> sceneObjects = new List<GameObject>();
            sceneObjects.AddRange(FindObjectsOfType(typeof(GameObject)) as GameObject[]);
            // Skip not root
            for(int i = 0; i < sceneObjects.Count; ++i)
            {
                var sceneGO = sceneObjects[i];
                // Removing at i and stepping back keeps i on the element that slid into that slot.
                if(sceneGO.transform.parent != null)
                {
                    sceneObjects.RemoveAt(i);
                    i--;
                    continue;
                }

                // Root objects with any hide flag set are dropped as well.
                if(sceneGO.hideFlags != 0)
                {
                    sceneObjects.RemoveAt(i);
                    i--;
                    continue;
                }
            }

            // The whole hierarchy that holds the loader root is kept, as only root objects are listed.
            var dontAdd = new GameObject[]{ _root.root.gameObject };
            goMeta = new List<GOMeta>();
            for(int i = 0; i < sceneObjects.Count; ++i)
            {
                var sceneGO = sceneObjects[i];
                bool add = true;
                foreach(var go in dontAdd)
                {
                    if(sceneGO == go)
                    {
                        add = false;
                        break;
                    }
                }

                if(!add)
                    continue;

                // Each remaining root becomes a tree, and dontAdd is also checked against the
                // children at every level.
                goMeta.Add(new GOMeta(null, sceneObjects[i], destroyAfterLoading, dontAdd));
            }

            sceneObjects.Clear();

            var step1 = 0.85f;
            var step2 = 0.9f;
            var step3 = 0.99f;

            yield return StartCoroutine(DestroyObjects(0f, step1));

            if(_loadingState == LoadingState.ErrorOccured)
            {
                Debug.LogError(Time.time + ": Loading: Error occured.");
                _loading = null;
                yield break;
            }

            yield return StartCoroutine(UnloadAssets(step1, step2));

            if(_loadingState == LoadingState.ErrorOccured)
            {
                Debug.LogError(Time.time + ": Loading: Error occured.");
                _loading = null;
                yield break;
            }

            yield return StartCoroutine(LoadSceneAsync(step2, step3));

            if(_loadingState == LoadingState.ErrorOccured)
            {
                Debug.LogError(Time.time + ": Loading: Error occured.");
                _loading = null;
                yield break;
            }

            yield return StartCoroutine(Postprocess(step3, 1f));

            if(_loadingState == LoadingState.ErrorOccured)
            {
                Debug.LogError(Time.time + ": Loading: Error occured.");
                _loading = null;
                yield break;
            }

            LogMemoryInfo("Loading: End");
            goMeta = null;
            // A forced collection with finalizers runs before the next memory log is taken.
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();

            LogMemoryInfo("Loading: GC");

            // Finished blocks new loads until ActivateScene sets the state back to NotLoading.
            _loadingState = LoadingState.Finished;

            if(onFinishedCallback != null)
            {
                onFinishedCallback();
                onFinishedCallback = null;
            }

            // Without automatic activation the caller must call ActivateScene; until then the
            // loaded scene stays inactive and LoadScene is ignored.
            if(_activateSceneOnFinished)
                yield return StartCoroutine(ActivateSceneDelayed(1f));

            LogMemoryInfo("Loading: Done");
            _loading = null;
        }

        /// <summary>
        /// The list holds children before parents. Deactivating from the end turns the roots off
        /// first, then destruction runs from the front so children go before their parents, in
        /// batches of DESTROY_AT_ONCE per frame. Example: 0.85 spread over 1700 objects adds 0.0005
        /// per object, clamped to this phase's range.
        /// </summary>
        IEnumerator DestroyObjects(float progressFrom, float progressTo)
        {
            _loadingState = LoadingState.DestroyObjects;

            // Fill list from DestroyMoment.OnDestroyObjects
            var toDestroy = new List<GOMeta>();
            for(int i = 0; i < goMeta.Count; ++i)
                goMeta[i].ToList(DestroyMoment.OnDestroyObjects, ref toDestroy);

            // Deactivate reverse (root game object)
            for(int i = toDestroy.Count - 1; i >= 0; --i)
            {
                toDestroy[i].DeactivateGameObject();
            }

            // With an empty list no batch runs and progress stays where it was.
            var valuePerObject = (progressTo - progressFrom)/toDestroy.Count;

            // Do Destroy List
            while(toDestroy.Count > 0)
            {
                // Yields before each batch, so destruction starts on the frame after deactivation.
                yield return null;
                for(int i = 0; i < DESTROY_AT_ONCE && toDestroy.Count > 0; ++i)
                {
                    toDestroy[0].DestroyGameObject();
                    _loadingProgress = Mathf.Clamp(_loadingProgress + valuePerObject, progressFrom, progressTo);
                    toDestroy.RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// Maps the unload operation's own 0–1 progress onto this slice of the range.
        /// </summary>
        IEnumerator UnloadAssets(float progressFrom, float progressTo)
        {
            _loadingState = LoadingState.UnloadAssets;

            _asop = null;
            _asop = Resources.UnloadUnusedAssets();
            _asop.priority = ASOPPRIORITY;
            _asop.allowSceneActivation = false;

            var valueFull = progressTo - progressFrom;
            while (!_asop.isDone)
            {
                yield return null;
                // With the range 0.85–0.9, operation progress 0.4 gives 0.85 + 0.05 × 0.4 = 0.87.
                _loadingProgress = Mathf.Clamp(progressFrom + valueFull * _asop.progress, progressFrom, progressTo);
            }
        }

        /// <summary>
        /// While activation is held back, Unity's load progress stops at 0.9, so the wait ends
        /// there rather than at isDone.
        /// </summary>
        private IEnumerator LoadSceneAsync(float progressFrom, float progressTo)
        {
            _loadingState = LoadingState.LoadSceneAsync;

            _asop = null;
            switch (_sceneIDType)
            {
            case SceneIDType.Int:
                _asop = Application.LoadLevelAsync(_sceneInt); break;
            case SceneIDType.String:
                _asop = Application.LoadLevelAsync(_sceneString); break;
            default:
                    Debug.LogError("Type of scene ID is unknown."); _loadingState = LoadingState.ErrorOccured; break;
            }

            if(_loadingState == LoadingState.ErrorOccured)
                yield break;

            _asop.priority = ASOPPRIORITY;
            _asop.allowSceneActivation = false;

            var valueFull = progressTo - progressFrom;
            while (_asop.progress < 0.9f)
            {
                yield return null;
                // Adding 0.1 maps 0.9 to the top of the slice: with 0.9–0.99, progress 0.5 gives
                // 0.9 + 0.09 × 0.6 = 0.954, and 0.9 gives 0.99.
                _loadingProgress = Mathf.Clamp(progressFrom + valueFull * (_asop.progress + 0.1f), progressFrom, progressTo);
            }
        }

        /// <summary>
        /// Destroys the OnPostprocess trees, meaning name matches and their ancestors, with the
        /// same order and batching as DestroyObjects. Nothing here changes the state, so it reads
        /// LoadSceneAsync for the whole phase.
        /// </summary>
        private IEnumerator Postprocess(float progressFrom, float progressTo)
        {
            // Fill list
            var toDestroy = new List<GOMeta>();
            for(int i = 0; i < goMeta.Count; ++i)
                goMeta[i].ToList(DestroyMoment.OnPostprocess, ref toDestroy);

            for(int i = toDestroy.Count - 1; i >= 0; --i)
            {
                toDestroy[i].DeactivateGameObject();
            }

            var valuePerObject = (progressTo - progressFrom)/toDestroy.Count;

            // Do Destroy List
            while(toDestroy.Count > 0)
            {
                yield return null;
                for(int i = 0; i < DESTROY_AT_ONCE && toDestroy.Count > 0; ++i)
                {
                    toDestroy[0].DestroyGameObject();
                    _loadingProgress = Mathf.Clamp(_loadingProgress + valuePerObject, progressFrom, progressTo);
                    toDestroy.RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// Counts real time, so a zero time scale does not hold activation back.
        /// </summary>
        private IEnumerator ActivateSceneDelayed(float time)
        {
            var start = Time.realtimeSinceStartup;
            while(Time.realtimeSinceStartup - start < time)
                yield return null;

            ActivateScene();
        }

        /// <summary>
        /// Acts only in Finished: lets the held load operation activate the new scene and returns
        /// the loader to NotLoading.
        /// </summary>
        public static void ActivateScene()
        {
            if(instance._loadingState == LoadingState.Finished)
            {
                instance._asop.allowSceneActivation = true;
                instance._asop = null;
                instance._loadingState = LoadingState.NotLoading;
            }
        }

        /// <summary>
        /// Writes a timestamped snapshot of the Profiler memory counters to the log.
        /// </summary>
        void LogMemoryInfo(string commentary)
        {
            Debug.Log(
                "\nMemory Info " + TimeBase.GetUtcNowString('-', ':') + "\n\n" +
                "Commentary: " + commentary + "\n\n" +
                "Mono heap size:               " + UnityEngine.Profiler.GetMonoHeapSize() + "Bytes\n" +
                "Mono used size:               " + UnityEngine.Profiler.GetMonoUsedSize() + "Bytes\n" +
                "Total allocated memory:       " + UnityEngine.Profiler.GetTotalAllocatedMemory() + "Bytes\n" +
                "Total reserved memory:        " + UnityEngine.Profiler.GetTotalReservedMemory() + "Bytes\n" +
                "Total unused reserved memory: " + UnityEngine.Profiler.GetTotalUnusedReservedMemory() + "Bytes\n\n"
            );
        }
    }
}
