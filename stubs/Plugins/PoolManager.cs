// Stand-in for PoolManager (PathologicalGames' object pooling), only what the game's scripts call.
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
    public static class PoolManager
    {
        public static readonly SpawnPoolsDict Pools = new SpawnPoolsDict();
    }

    // The pools by name.
    public class SpawnPoolsDict
    {
        private readonly Dictionary<string, SpawnPool> _pools = new Dictionary<string, SpawnPool>();

        // A pool whose object was destroyed (e.g. with its scene) no longer counts.
        public bool TryGetValue(string poolName, out SpawnPool spawnPool)
        {
            if (_pools.TryGetValue(poolName, out spawnPool) && spawnPool != null)
                return true;
            _pools.Remove(poolName);
            spawnPool = null;
            return false;
        }

        // A new pool on a new GameObject of that name.
        public SpawnPool Create(string poolName)
        {
            var pool = new GameObject(poolName).AddComponent<SpawnPool>();
            pool.poolName = poolName;
            _pools[poolName] = pool;
            return pool;
        }
    }

    public class SpawnPool : MonoBehaviour
    {
        public string poolName = "";

        private readonly Dictionary<string, PrefabPool> _prefabPools = new Dictionary<string, PrefabPool>();

        // By prefab name.
        public Dictionary<string, PrefabPool> prefabPools
        {
            get { return _prefabPools; }
        }

        public PrefabPool GetPrefabPool(Transform prefab)
        {
            PrefabPool prefabPool;
            if (prefab != null && _prefabPools.TryGetValue(prefab.name, out prefabPool) && prefabPool.prefab == prefab)
                return prefabPool;
            return null;
        }

        public void CreatePrefabPool(PrefabPool prefabPool)
        {
            _prefabPools[prefabPool.prefab.name] = prefabPool;
        }

        // Reuses a despawned instance or clones the prefab; null when the pool's limit refuses.
        public Transform Spawn(Transform prefab, Vector3 pos, Quaternion rot)
        {
            PrefabPool prefabPool = GetPrefabPool(prefab);
            if (prefabPool == null)
            {
                prefabPool = new PrefabPool(prefab);
                CreatePrefabPool(prefabPool);
            }
            prefabPool.spawned.RemoveAll(t => t == null);
            prefabPool.despawned.RemoveAll(t => t == null);

            Transform inst;
            if (prefabPool.despawned.Count > 0)
            {
                inst = prefabPool.despawned[0];
                prefabPool.despawned.RemoveAt(0);
            }
            else if (prefabPool.limitInstances && prefabPool.spawned.Count >= prefabPool.limitAmount)
            {
                // First in, first out: the oldest instance is taken back; otherwise nothing spawns.
                if (!prefabPool.limitFIFO || prefabPool.spawned.Count == 0)
                    return null;
                inst = prefabPool.spawned[0];
                Despawn(inst);
                prefabPool.despawned.Remove(inst);
            }
            else
            {
                inst = Object.Instantiate(prefab, pos, rot);
                inst.name = prefab.name + "(Clone)" + (prefabPool.spawned.Count + prefabPool.despawned.Count).ToString("000");
            }

            inst.parent = transform;
            inst.position = pos;
            inst.rotation = rot;
            prefabPool.spawned.Add(inst);
            inst.gameObject.SetActive(true);
            inst.gameObject.BroadcastMessage("OnSpawned", SendMessageOptions.DontRequireReceiver);
            return inst;
        }

        public bool IsSpawned(Transform instance)
        {
            foreach (var prefabPool in _prefabPools.Values)
                if (prefabPool.spawned.Contains(instance))
                    return true;
            return false;
        }

        // Deactivates the instance and keeps it for reuse.
        public void Despawn(Transform instance)
        {
            foreach (var prefabPool in _prefabPools.Values)
            {
                if (!prefabPool.spawned.Remove(instance))
                    continue;
                prefabPool.despawned.Add(instance);
                instance.gameObject.BroadcastMessage("OnDespawned", SendMessageOptions.DontRequireReceiver);
                instance.gameObject.SetActive(false);
                return;
            }
        }

        public void DespawnAll()
        {
            foreach (var prefabPool in _prefabPools.Values)
                foreach (var instance in prefabPool.spawned.ToArray())
                    Despawn(instance);
        }

        public Transform GetPrefab(Transform instance)
        {
            foreach (var prefabPool in _prefabPools.Values)
                if (prefabPool.spawned.Contains(instance) || prefabPool.despawned.Contains(instance))
                    return prefabPool.prefab;
            return null;
        }
    }

    // One prefab's instances and settings. Preloading and culling are kept as settings only.
    public class PrefabPool
    {
        public Transform prefab;

        public int preloadAmount = 1;
        public bool cullDespawned = false;
        public int cullAbove = 50;
        public int cullDelay = 60;
        public bool limitInstances = false;
        public int limitAmount = 100;
        public bool limitFIFO = false;

        public readonly List<Transform> spawned = new List<Transform>();
        public readonly List<Transform> despawned = new List<Transform>();

        public PrefabPool(Transform prefab)
        {
            this.prefab = prefab;
        }
    }
}
