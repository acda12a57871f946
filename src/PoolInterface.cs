/*
 * Wraps the PathologicalGames pooling API in static helpers driven by PoolInterface components.
 * Each PoolType names one SpawnPool, created on first spawn, and each prefab gets a PrefabPool
 * seeded from its PoolSettings. Spawn records the owning pool on the instance, may start a timed
 * despawn and replays its particle systems. Despawn resolves the pool lazily, restores settings a
 * forced spawn changed and stops particles, or just deactivates objects no pool owns.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using PathologicalGames;

public class PoolInterface : MonoBehaviour
{
    /// <summary>
    /// Copied into a PrefabPool only when that prefab's PrefabPool is first created;
    /// spawnedLifespan and the fallback limits in AvailableToSpawnCount are read live.
    /// </summary>
    [System.Serializable]
    public class PoolSettings
    {
        // boolean controls for preferences in the Unity Inspector
        public bool cullDespawned = false;	// despawn culling
        public bool limitInstances = false;	// spawn limit activation

        public float spawnedLifespan = 5;  // despawn object after lifespan time
        public int preloadAmount = 1;	// preload amount of prefabs
        public int cullAbove = 5;		// maximum amount of prefabs allowed for despawning
        public int cullDelay = 1;		// seconds of delay for the despawn of for every prefab
        public int limitAmount = 5;		// maximum amount of prefabs allowed for spawning
        public bool limitFIFO = true;       // first in first out, instead of just not spawning anything

        public PoolSettings()
        {
            spawnedLifespan = 5;
            preloadAmount = 1;
            cullDespawned = false;
            cullAbove = 5;
            cullDelay = 1;
            limitInstances = false;
            limitAmount = 5;
            limitFIFO = true;
        }
    }

    /// <summary>
    /// Read only when a SpawnPool is created: NGUI then adds a UIPanel to it.
    /// </summary>
    public enum PoolSubtype
    {
        Default = 0,
        NGUI = 1,
    }

    /// <summary>
    /// Each value's name is the SpawnPool name, so all prefabs sharing a PoolType share one
    /// SpawnPool.
    /// </summary>
    public enum PoolType
    {
        Default = 0,
        PointSound = 1,
    }

    public PoolType poolType = PoolType.Default;
    public PoolSubtype poolSubtype = PoolSubtype.Default;

    public PoolSettings poolSettings = new PoolSettings();

    /// <summary>
    /// Object found with GameObject.Find that a newly created SpawnPool is parented to; if empty or
    /// not found, the pool stays unparented.
    /// </summary>
    public string parentName = string.Empty;
    /// <summary>
    /// Layer of a newly created SpawnPool; empty means layer 0.
    /// </summary>
    public string layerName = string.Empty;

    /// <summary>
    /// On spawned instances, the owning SpawnPool; set by Spawn or looked up by Despawn while still
    /// null.
    /// </summary>
    public SpawnPool pool = null;
    /// <summary>
    /// Tells Despawn to restore the PrefabPool's limit and culling flags that a forced Spawn turned
    /// off.
    /// </summary>
    public bool forceSpawned = false;

    /// <summary>
    /// GetPrefab cuts this many characters off an instance name to get its PrefabPool key:
    /// "Bullet(Clone)003" has 16, leaving "Bullet".
    /// </summary>
    private const string postfixOfSpawned = "(Clone)000";
    /// <summary>
    /// Gathered on the instance's first Spawn, played on every spawn, stopped and cleared on
    /// Despawn.
    /// </summary>
    private List<ParticleSystem> pSystems;

    // Corutina para desaparecer instancias de la pool que hayan sido activadas con un tiempo limitado de vida en esta escena
    private Coroutine _delayedDespawn = null;

    private Coroutine _followParent = null;
    private Transform _followedParent = null;

    // < PoolSettings > //////////////////////////////////////////////////////
	
    public float Lifespan
    {
        get { return poolSettings.spawnedLifespan; }
    }

    /// <summary>
    /// Overwrites every setting, creating poolSettings if null; an existing PrefabPool for this
    /// prefab keeps its old values, because SetPrefabPool only configures new ones.
    /// </summary>
    public void SetProperties(float spawnedLifespan, int preloadAmount, bool cullDespawned, int cullAbove,
                              int cullDelay, bool limitInstances, int limitAmount, bool limitFIFO)
    {
        if (poolSettings == null)
            poolSettings = new PoolSettings();

        poolSettings.spawnedLifespan = spawnedLifespan;

        poolSettings.preloadAmount = preloadAmount;

        poolSettings.cullDespawned = cullDespawned;
        poolSettings.cullAbove = cullAbove;
        poolSettings.cullDelay = cullDelay;
        poolSettings.limitInstances = limitInstances;
        poolSettings.limitAmount = limitAmount;
        poolSettings.limitFIFO = limitFIFO;
    }

    // </ PoolSettings > /////////////////////////////////////////////////////

    void OnValidate()
    {
    }

    void Awake()
    {
    }

    public static string PoolTypeToName(PoolType poolType)
    {
        return poolType.ToString();
    }

    /// <summary>
    /// Enum.Parse here is case-sensitive and throws ArgumentException for a name that is not a
    /// PoolType member.
    /// </summary>
    public static PoolType NameToPoolType(string poolName)
    {
        return (PoolType)System.Enum.Parse(typeof(PoolType), poolName);
    }

    /// <summary>
    /// Looks up the pool for the prefab's PoolType without creating it; false means no pool of that
    /// name exists yet.
    /// </summary>
    private static bool GetSpawnPool(PoolInterface prefab, out SpawnPool spawnPool)
    {
        string name = PoolTypeToName(prefab.poolType);
        if (string.IsNullOrEmpty(name))
        {
            spawnPool = null;
            return false;
        }

        if (PoolManager.Pools.TryGetValue(name, out spawnPool))
            return true;
        
        return false;
    }

    /// <summary>
    /// Remaining spawn capacity: int.MaxValue when unlimited, and the prefab's own limitAmount
    /// while its pools don't exist. Otherwise it is limitAmount minus spawned, clamped to
    /// 0..limitAmount, so limit 5 with 3 spawned gives 2, and 7 spawned after forced spawns gives
    /// 0.
    /// </summary>
    public static int AvailableToSpawnCount(PoolInterface prefab)
    {
        if (!prefab)
        {
            Debug.LogError("ERROR: PoolInterface is NULL");
            return 0;
        }

        SpawnPool spawnPool;
        if (!GetSpawnPool(prefab, out spawnPool))
        {
            return prefab.poolSettings.limitInstances ? prefab.poolSettings.limitAmount : int.MaxValue;
        }

        PrefabPool prefabPool;
        if (spawnPool.prefabPools.TryGetValue(prefab.name, out prefabPool))
        {
            return prefabPool.limitInstances ? Mathf.Clamp(prefabPool.limitAmount - prefabPool.spawned.Count, 0, prefabPool.limitAmount)
                                             : int.MaxValue;
        }

        return prefab.poolSettings.limitInstances ? prefab.poolSettings.limitAmount : int.MaxValue;
    }

    /// <summary>
    /// Returns the existing SpawnPool or creates one; layer, parent and panel are applied only on
    /// creation, so the first prefab spawned of each PoolType decides them for the rest.
    /// </summary>
    private static bool SetSpawnPool(PoolInterface prefab, out SpawnPool spawnPool)
    {
        string name = PoolTypeToName(prefab.poolType);
        if (string.IsNullOrEmpty(name))
        {
            Debug.LogError("ERROR: PoolInterface of " + prefab.name + " doesn't have a valid name SpawnPool name to filter.");
            spawnPool = null;
            return false;
        }

        if (PoolManager.Pools.TryGetValue(name, out spawnPool))
            return true;

        // Create the SpawnPool
        spawnPool = PoolManager.Pools.Create(name);

        // Associate UIPanel component to the spawnPool if needed
        switch (prefab.poolSubtype)
        {
            case PoolSubtype.NGUI:
                UIPanel panel = spawnPool.gameObject.AddComponent<UIPanel>();
                panel.sortingOrder = 1;
                panel.showInPanelTool = false;
                break;
            default:
                break;
        }

        spawnPool.gameObject.layer = string.IsNullOrEmpty(prefab.layerName) ? 0 : LayerMask.NameToLayer(prefab.layerName);

        string parentName = prefab.parentName;
        if (!string.IsNullOrEmpty(prefab.parentName))
        {
            GameObject parent = GameObject.Find(parentName);
            if (parent != null)
            {
                spawnPool.transform.parent = parent.transform;
                spawnPool.transform.localPosition = Vector3.zero;
                spawnPool.transform.rotation = Quaternion.identity;
            }
        }

        return true;
    }

    /// <summary>
    /// Always returns true; the first call for a prefab creates its PrefabPool from its
    /// PoolSettings, and later calls reuse it unchanged.
    /// </summary>
    private static bool SetPrefabPool(PoolInterface prefab, SpawnPool spawnPool)
    {
        PrefabPool prefabPool = spawnPool.GetPrefabPool(prefab.transform);
        if (prefabPool == null)
        {
            prefabPool = new PrefabPool(prefab.transform);
            prefabPool.preloadAmount = prefab.poolSettings.preloadAmount;
            prefabPool.cullDespawned = prefab.poolSettings.cullDespawned;
            prefabPool.cullAbove = prefab.poolSettings.cullAbove;
            prefabPool.cullDelay = prefab.poolSettings.cullDelay;
            prefabPool.limitInstances = prefab.poolSettings.limitInstances;
            prefabPool.limitAmount = prefab.poolSettings.limitAmount;
            prefabPool.limitFIFO = prefab.poolSettings.limitFIFO;

            spawnPool.CreatePrefabPool(prefabPool);
        }

        return true;
    }

    /// <summary>
    /// Finds an instance's prefab by trimming the suffix from its name and matching PrefabPool
    /// keys; returns null without a pool, when the name is no longer than the suffix, or when no
    /// key matches.
    /// </summary>
    private static Transform GetPrefab(PoolInterface instance)
    {
        if (!instance.pool)
            return null;

        int sufLength = postfixOfSpawned.Length;
        int nameLength = instance.name.Length;

        if (sufLength >= nameLength)
            return null;

        var prefabPools = instance.pool.prefabPools;
        
        foreach (var entry in prefabPools)
        {
            if (entry.Key != instance.name.Substring(0, nameLength - sufLength))
                continue;

            return entry.Value.prefab;
        }

        return null;
    }

    /// <summary>
    /// Fetches or creates the SpawnPool, then the PrefabPool; false only when the pool name is
    /// empty.
    /// </summary>
    private static bool PrepareToSpawn(PoolInterface prefab, out SpawnPool spawnPool)
    {
        if (!SetSpawnPool(prefab, out spawnPool))
            return false;

        return SetPrefabPool(prefab, spawnPool);
    }

    /// <summary>
    /// Spawned instances as held by the prefab's PrefabPool, or null when either pool has not been
    /// created.
    /// </summary>
    public static List<Transform> GetSpawned(PoolInterface prefab)
    {
        if (!prefab)
        {
            Debug.LogError("ERROR: PoolInterface is NULL");
            return null;
        }

        SpawnPool spawnPool;
        if (!GetSpawnPool(prefab, out spawnPool))
        {
            return null;
        }

        PrefabPool prefabPool;
        if (spawnPool.prefabPools.TryGetValue(prefab.name, out prefabPool))
        {
            return prefabPool.spawned;
        }

        return null;
    }

    public static List<Transform> GetDespawned(PoolInterface prefab)
    {
        if (!prefab)
        {
            Debug.LogError("ERROR: PoolInterface is NULL");
            return null;
        }

        SpawnPool spawnPool;
        if (!GetSpawnPool(prefab, out spawnPool))
        {
            return null;
        }

        PrefabPool prefabPool;
        if (spawnPool.prefabPools.TryGetValue(prefab.name, out prefabPool))
        {
            return prefabPool.despawned;
        }

        return null;
    }

    /// <summary>
    /// Depth-first walk that adds the root's ParticleSystem before those of its descendants.
    /// </summary>
    static void GetParticleSystemsRecursively(ref List<ParticleSystem> pSystems, Transform root)
    {
        ParticleSystem pSystem = root.GetComponent<ParticleSystem>();
        if (pSystem)
            pSystems.Add(pSystem);

        foreach (Transform child in root)
        {
            GetParticleSystemsRecursively(ref pSystems, child);
        }
    }

    /// <summary>
    /// Creates pools on demand; returns null when the pool cannot be prepared or yields no
    /// instance.
    /// </summary>
    public static Transform Spawn(PoolInterface prefab, Vector3 pos, Quaternion rot, bool despawn = false, bool forceSpawn = false)
    {
        // Prepare the poolSpawn and the prefabPool or use the existing ones
        SpawnPool spawnPool;
        if (!PrepareToSpawn(prefab, out spawnPool))
            return null;

        // Spawn the prefab and get its instance
        Transform instance;
        if (forceSpawn)
        {
            // forceSpawn turns off limits and culling on the shared PrefabPool until the forced
            // instance is despawned.
            PrefabPool prefabPool = spawnPool.prefabPools[prefab.name];

            // Looked up by prefab.name, relying on PrepareToSpawn having just created or found
            // this PrefabPool.
            prefabPool.limitInstances = false;
            prefabPool.cullDespawned = false;

            instance = spawnPool.Spawn(prefab.transform, pos, rot);

            if (!instance)
                return null;
        }
        else
        {
            instance = spawnPool.Spawn(prefab.transform, pos, rot);
            if (!instance)
                return null;
        }

        // Configure the instance if needed
        PoolInterface pInstance = instance.GetComponent<PoolInterface>();

        // Set only once per instance object, so a reused instance keeps the pool it first came
        // from.
        if (!pInstance.pool)
            pInstance.pool = spawnPool;

        // Cleared as well as set, so a normal spawn of a reused object skips the forced-spawn
        // restore in Despawn.
        pInstance.forceSpawned = forceSpawn;

        // A lifespan of 0 or less disables the timer even when despawn is true.
        if (despawn && prefab.poolSettings.spawnedLifespan > 0)
            Despawn(pInstance, prefab.poolSettings.spawnedLifespan);

        // Collected only on the first spawn; pooled reuse replays the same list.
        if (pInstance.pSystems == null)
        {
            pInstance.pSystems = new List<ParticleSystem>();
            GetParticleSystemsRecursively(ref pInstance.pSystems, instance);
        }

        foreach (ParticleSystem pSystem in pInstance.pSystems)
            pSystem.Play();

        // Return the instance owner to operate is as needed.
        return instance;
    }

    public static Transform Spawn(PoolInterface prefab, bool despawn, bool forceSpawn = false)
    {
        return Spawn(prefab, Vector3.zero, Quaternion.identity, despawn, forceSpawn);
    }

    /// <summary>
    /// Activates an object in place without any pool and broadcasts OnSpawned to it and its
    /// children, mirroring FakeDespawn.
    /// </summary>
    public static void FakeSpawn(PoolInterface instance, Vector3 pos, Quaternion rot)
    {
        instance.transform.position = pos;
        instance.transform.rotation = rot;

        instance.gameObject.SetActive(true);
        instance.gameObject.BroadcastMessage("OnSpawned", SendMessageOptions.DontRequireReceiver);
    }
    /// <summary>
    /// Falls back to FakeDespawn when no pool or prefab matches. Objects the pool no longer counts
    /// as spawned are left alone, so repeated calls have no further effect.
    /// </summary>
    public static void Despawn(PoolInterface instance)
    {
        if (!instance)
        {
            Debug.LogError("ERROR: PoolInterface is NULL");
            return;
        }

        if (instance.pool == null)
        {
            string name = PoolTypeToName(instance.poolType);
            if (string.IsNullOrEmpty(name))
            {
                FakeDespawn(instance);
                return;
            }

            if (!PoolManager.Pools.TryGetValue(name, out instance.pool))
            {
                FakeDespawn(instance);
                return;
            }

            if (GetPrefab(instance) == null)
            {
                // Not one of the pool's own: unlinked again so the next despawn also falls back.
                instance.pool = null;
                FakeDespawn(instance);
                return;
            }
        }

        // Restores the flags from this instance's own poolSettings.
        if (instance.forceSpawned)
        {
            Transform prefab = instance.pool.GetPrefab(instance.transform);
            if (prefab)
            {
                PrefabPool prefabPool = instance.pool.prefabPools[prefab.name];
                prefabPool.limitInstances = instance.poolSettings.limitInstances;
                prefabPool.cullDespawned = instance.poolSettings.cullDespawned;
            }

            instance.forceSpawned = false;
        }

        // Stopping and clearing removes live particles before the object goes back; Clear(false)
        // is enough because the list already holds every system in the hierarchy.
        if (instance.pool.IsSpawned(instance.transform))
        {
            foreach (ParticleSystem pSystem in instance.pSystems)
            {
                pSystem.Stop();
                pSystem.Clear(false);
            }

            instance.pool.Despawn(instance.transform);
        }
    }

    /// <summary>
    /// A new timer starts only on an object active in the hierarchy, because inactive objects
    /// cannot run coroutines.
    /// </summary>
    public static void Despawn(PoolInterface instance, float seconds, bool unscaled = false)
    {
        if (instance == null)
        {
            Debug.LogError("ERROR: PoolInterface is NULL");
            return;
        }

        // Interrumpimos la ejecución del desaparecimiento temporizirado si es que había alguno
        UsefulBase.UtilsBase.StopCoroutine(instance, ref instance._delayedDespawn);

        if (instance.gameObject.activeInHierarchy)
        {
            // Lanzamos la ejecución del desaparecimiento con el tiempo que corresponda desde ahora mismo
            UsefulBase.UtilsBase.StartCoroutine(instance, ref instance._delayedDespawn, DespawnAfterSeconds(instance, seconds, unscaled));
        }
    }

    /// <summary>
    /// Counts down by frame time after each frame: 0.05 s at 0.02 s per frame despawns on the third
    /// frame. With scaled time and timeScale 0 it never advances; seconds of 0 or less despawn at
    /// once.
    /// </summary>
    private static IEnumerator DespawnAfterSeconds(PoolInterface instance, float seconds, bool unscaled)
    {
        float countdown = seconds;

        while (countdown > 0.0f)
        {
            yield return null;
            countdown -= !unscaled ? Time.deltaTime : Time.unscaledDeltaTime;
        }

        // Cleared first so the handle no longer refers to this finished coroutine.
        instance._delayedDespawn = null;

        Despawn(instance);
    }

    /// <summary>
    /// Despawns everything in the SpawnPool for this PoolType, including other prefabs sharing it;
    /// does nothing if that pool doesn't exist.
    /// </summary>
    public static void DespawnAll(PoolInterface prefab)
    {
        if (!prefab)
        {
            Debug.LogError("ERROR: PoolInterface is NULL");
            return;
        }

        SpawnPool spawnPool;
        if (GetSpawnPool(prefab, out spawnPool))
            spawnPool.DespawnAll();
    }

    /// <summary>
    /// Only cancels a pending timer; the object stays spawned.
    /// </summary>
    public static void TerminateDespawn(PoolInterface instance)
    {
        if (!instance)
        {
            Debug.LogError("ERROR: PoolInterface is NULL");
            return;
        }

        // Interrumpimos la ejecución del desaparecimiento temporizirado si es que había alguno
        UsefulBase.UtilsBase.StopCoroutine(instance, ref instance._delayedDespawn);
    }

    /// <summary>
    /// Broadcasts before SetActive(false), because Unity does not send messages to inactive
    /// objects.
    /// </summary>
    public static void FakeDespawn(PoolInterface instance)
    {
        instance.gameObject.BroadcastMessage("OnDespawned", SendMessageOptions.DontRequireReceiver);
        instance.gameObject.SetActive(false);
    }

    /// <summary>
    /// Tracks a transform's position instead of reparenting; each call replaces the previous
    /// follow.
    /// </summary>
    public void SetParent(Transform parent)
    {
        UsefulBase.UtilsBase.StopCoroutine(this, ref _followParent);

        UsefulBase.UtilsBase.StartCoroutine(this, ref _followParent, FollowParent(parent));
    }

    /// <summary>
    /// Copies only position, at each frame's end; once the parent is destroyed, Unity's null check
    /// ends the loop and the object despawns itself.
    /// </summary>
    private IEnumerator FollowParent(Transform parent)
    {
        _followedParent = parent;

        while (parent != null)
        {
            transform.position = parent.position;
            yield return new WaitForEndOfFrame();
        }

        Despawn(this);
    }

    void OnDestroy()
    {
    }
}
