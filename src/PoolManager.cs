/*
 * Keeps a stack of inactive GameObjects for each prefab so callers can reuse instances instead of
 * instantiating and destroying them. Create either pops a stored instance or instantiates a new
 * one, and records in spawnedObjects which pool it belongs to. Recycle only queues the object, and
 * LateUpdate later disables it, reparents it under its pool's holder and pushes it back. Pools are
 * keyed by the prefab reference and are created on first use, from the initialPools list in Awake,
 * or through CacheObjects. An object that did not come from Create has no pool, so recycling it
 * logs a warning and destroys it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PoolManager : MonoBehaviour
{
    private static PoolManager _instance = null;
    /// <summary>
    /// On first access, looks for an existing PoolManager in the scene and, if there is none,
    /// creates a GameObject named Pool Manager with a new one; the Unity null check also treats a
    /// destroyed instance as missing.
    /// </summary>
    public static PoolManager Instance
    {
        get
        {
            if (!_instance)
            {
                _instance = FindObjectOfType(typeof(PoolManager)) as PoolManager;
                if (!_instance)
                {
                    var go = new GameObject("Pool Manager");
                    _instance = go.AddComponent<PoolManager>();
                }
            }
            return _instance;
        }
    }

    private Transform _cachedTransform;

    public List<InitialPools> initialPools = new List<InitialPools>();

    /// <summary>
    /// Maps each prefab to its single pool; CreatePool uses Dictionary.Add, which throws if the
    /// same prefab is registered twice.
    /// </summary>
    private Dictionary<GameObject, Pool> pools = new Dictionary<GameObject, Pool>();
    /// <summary>
    /// Maps each live instance handed out by Create to the pool it will return to.
    /// </summary>
    private Dictionary<GameObject, Pool> spawnedObjects = new Dictionary<GameObject, Pool>();

    /// <summary>
    /// Objects waiting to be returned at the end of the frame; the Contains check in Recycle keeps
    /// each object in the list only once.
    /// </summary>
    private List<GameObject> queuedRecycles = new List<GameObject>();

    private Transform cachedTransform
    {
        get
        {
            if (!_cachedTransform)
            {
                _cachedTransform = transform;
            }
            return _cachedTransform;
        }
    }

    void Awake()
    {
        foreach (var pool in initialPools)
        {
            CreatePool(pool.prefab, pool.initialPoolSize);
        }
    }

    /// <summary>
    /// Makes a child GameObject named after the prefab to hold the inactive instances, registers
    /// the pool, then fills it with initialSize disabled copies.
    /// </summary>
    Pool CreatePool(GameObject prefab, int initialSize = 0)
    {
        GameObject go = new GameObject();
        go.name = string.Format("{0} Pool", prefab.name);
        Transform poolTransform = go.transform;
        poolTransform.parent = cachedTransform;
        poolTransform.localPosition = Vector3.zero;

        Pool pool = new Pool(prefab, poolTransform, initialSize);
        pools.Add(prefab, pool);
        AddObjectsToPool(pool, prefab, initialSize);

        return pool;
    }

    /// <summary>
    /// Each copy is parented under the holder and disabled before it is pushed, so stored objects
    /// stay inactive until ReuseObject turns them on.
    /// </summary>
    void AddObjectsToPool(Pool pool, GameObject prefab, int count)
    {
        for (int i = 0; i < count; i++)
        {
            var go = InstantiateObject(prefab, Vector3.zero, Quaternion.identity);
            go.transform.SetParent(pool.holder);
            go.SetActive(false);
            pool.objects.Push(go);
        }
    }

    public GameObject Create(GameObject prefab)
    {
        return Create(prefab, Vector3.zero, Quaternion.identity);
    }

    public GameObject Create(GameObject prefab, Vector3 position, Quaternion rotation)
    {
        GameObject obj;
        Pool pool;

        // An unknown prefab gets an empty pool, so its first object is always a fresh instance.
        if (!pools.ContainsKey(prefab))
        {
            pool = CreatePool(prefab);
            obj = InstantiateObject(prefab, position, rotation);
        }
        else
        {
            pool = pools[prefab];
            if (pool.objects.Count > 0)
            {
                obj = ReuseObject(pool, position, rotation);
            }
            else
            {
                obj = InstantiateObject(prefab, position, rotation);
            }
        }
        // Recording the pool here is what later lets Recycled accept the object.
        spawnedObjects.Add(obj, pool);
        return obj;
    }

    public void CacheObjects(GameObject prefab, int count)
    {
        Pool pool;
        if (!pools.ContainsKey(prefab))
        {
            pool = CreatePool(prefab);
        }
        else
        {
            pool = pools[prefab];
        }

        AddObjectsToPool(pool, prefab, count);
    }

    public void ReduceCache(GameObject prefab, int count)
    {
        if (!pools.ContainsKey(prefab))
        {
            return;
        }

        Pool pool = pools[prefab];
        // Stops early when the stack empties, so a count larger than the cache destroys everything
        // stored and no more.
        for (int i = 0; pool.objects.Count > 0 && i < count; i++)
        {
            GameObject obj = pool.objects.Pop();
            Destroy(obj);
        }
    }

    /// <summary>
    /// Only queues the object; the actual return happens in LateUpdate, so the object stays active
    /// for the rest of the current frame.
    /// </summary>
    public void Recycle(GameObject go)
    {
        if (!queuedRecycles.Contains(go))
        {
            queuedRecycles.Add(go);
        }
    }

    void LateUpdate()
    {
        foreach (var obj in queuedRecycles)
        {            
            Recycled(obj);
        }

        queuedRecycles.Clear();
    }

    private void Recycled(GameObject go)
    {
        // Skips an object that was destroyed after it was queued.
        if (!go)
        {
            return;
        }

        if (spawnedObjects.ContainsKey(go))
        {
            Pool pool = spawnedObjects[go];
            go.SetActive(false);
            Transform goTransform = go.transform;
            goTransform.parent = pool.holder;
            goTransform.localPosition = Vector3.zero;
            // Pool is a struct, but its objects field refers to the same Stack as the stored
            // entry, so pushing through this copy updates the pool.
            pool.objects.Push(go);
            spawnedObjects.Remove(go);
        }
        else
        {
            // An object not made through Create has no pool to go back to, so it is destroyed
            // instead.
            Debug.LogWarning(string.Format("Pool Manager: Attempted to recycle '{0}' without having created it without using PoolManager.Create", go.name));
            Destroy(go);
        }
    }

    GameObject InstantiateObject(GameObject prefab, Vector3 position, Quaternion rotation)
    {
        return Instantiate(prefab, position, rotation) as GameObject;
    }

    GameObject ReuseObject(Pool pool, Vector3 position, Quaternion rotation)
    {
        GameObject go = pool.objects.Pop();
        Transform goTransform = go.transform;
        // Detaches the object from the holder so the position and rotation below are set in world
        // space.
        goTransform.parent = null;
        goTransform.position = position;
        goTransform.rotation = rotation;
        go.SetActive(true);
        return go;
    }
}
public struct Pool
{
    public GameObject prefab;
    public Stack<GameObject> objects;
    public Transform holder;

    /// <summary>
    /// initialSize only presizes the stack's capacity; AddObjectsToPool adds the actual objects.
    /// </summary>
    public Pool(GameObject newPrefab, Transform newHolder, int initialSize = 0)
    {
        prefab = newPrefab;
        holder = newHolder;
        if (initialSize > 0)
        {
            objects = new Stack<GameObject>(initialSize);
        }
        else
        {
            objects = new Stack<GameObject>();
        }
    }
}

/// <summary>
/// One entry of the inspector-editable list that Awake turns into a prefilled pool.
/// </summary>
[System.Serializable]
public class InitialPools
{
    public GameObject prefab;
    public int initialPoolSize;
}
