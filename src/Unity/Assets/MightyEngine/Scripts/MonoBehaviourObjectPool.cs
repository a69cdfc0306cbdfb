/*
 * Reuses instances of MonoBehaviourThatPools prefabs, grouped by each component's poolKey(). Idle
 * instances wait deactivated in a queue per key, and handed-out ones are listed per key as active.
 * nextObjectThatMatches takes from the queue or instantiates a new copy, then activates it, calls
 * OnExitPool and assignPool, and records it as active. returnObject reverses this, and OnEnterPool
 * decides whether the instance is queued again or destroyed. Both dictionaries create empty
 * entries for unknown keys on first access, so lookups and counts never meet a missing key.
 */
using System.Collections.Generic;

using UnityEngine;
public sealed class MonoBehaviourObjectPool
{
    /// <summary>
    /// Returned objects are reparented here; when this is null they move to the scene root.
    /// </summary>
    public Transform containerParent;
    private Dictionary<string, Queue<MonoBehaviourThatPools>> objectPool = new Dictionary<string, Queue<MonoBehaviourThatPools>>();
    private Dictionary<string, List<MonoBehaviourThatPools>> activeItems = new Dictionary<string, List<MonoBehaviourThatPools>>();

    public GameObject nextObjectThatMatches(GameObject sourceObject)
    {
        if (sourceObject == null)
        {
            return null;
        }
        MonoBehaviourThatPools sourceTemplate = sourceObject.GetComponent<MonoBehaviourThatPools>();

        if (sourceTemplate == null)
        {
            MDebug.LogError("[MonoBehaviourObjectPool] Universal Object Pool only works with types that inherit from MonoBehaviourThatPools: [" + sourceObject.name + "]");
            return null;
        }

        // The key comes from the source prefab, so any prefabs sharing a key share the same queued
        // instances.
        GameObject pooledSourceObject = nextObjectWithKey(sourceTemplate.poolKey());

        if (pooledSourceObject != null)
        {
            // Activation happens before OnExitPool so exit hooks that start coroutines, such as a
            // delayed return, run on an active object.
            pooledSourceObject.SetActive(true);
            var pooledTemplate = pooledSourceObject.GetComponent<MonoBehaviourThatPools>();
            pooledTemplate.OnExitPool(this);
            pooledTemplate.assignPool(this);
            addActiveItem(pooledTemplate);
            return pooledSourceObject;
        }

        // Instantiate would name the copy with a "(Clone)" suffix; copying the source name keeps
        // instance names matching the prefab.
        GameObject returnValue = (GameObject)GameObject.Instantiate(sourceObject);
        returnValue.name = sourceObject.name;
        returnValue.SetActive(true);
        MonoBehaviourThatPools pooledTemp = returnValue.GetComponent<MonoBehaviourThatPools>();
        pooledTemp.OnExitPool(this);
        pooledTemp.assignPool(this);
        addActiveItem(pooledTemp);
        return returnValue;
    }

    public GameObject nextObjectWithKey(string key)
    {
        // Only dequeues; activation and active tracking are left to nextObjectThatMatches. An
        // empty or missing queue returns null so the caller instantiates instead.
        Queue<MonoBehaviourThatPools> theQueue = getPoolQueueWithKey(key);
        if (theQueue == null || theQueue.Count == 0)
        {
            return null;
        }

        MonoBehaviourThatPools item = (MonoBehaviourThatPools)theQueue.Dequeue();

        // A queued component whose object was destroyed compares equal to null in Unity, so it is
        // logged and null is returned.
        if (item == null)
        {
            MDebug.LogError("[MonoBehaviourObjectPool] Had trouble dequeing an pooled item for: " + key);
            return null;
        }

        return item.gameObject;
    }

    public void returnObject(GameObject sourceObject)
    {
        MonoBehaviourThatPools sourceTemplate = sourceObject.GetComponent<MonoBehaviourThatPools>();
        if (sourceTemplate == null)
        {
            MDebug.LogError("[MonoBehaviourObjectPool] Universal Object Pool only works with types that inherit from MonoBehaviourThatPools: [" + sourceObject.name + "]");
            return;
        }
        returnObject(sourceTemplate);
    }

    public void returnObject(MonoBehaviourThatPools sourceTemplate)
    {
        if (sourceTemplate == null)
        {
            MDebug.LogError("[MonoBehaviourObjectPool] returnObject() was passed a null MonoBehaviourThatPools");
            return;
        }

        // Reparenting first pulls the instance out of any hierarchy it was attached to, such as a
        // source it was childed under.
        sourceTemplate.transform.parent = containerParent != null ? containerParent : null;

        removeActiveItem(sourceTemplate);

        // true queues the deactivated instance for reuse; false destroys it.
        bool success = sourceTemplate.OnEnterPool(this);

        if (success)
        {
            enqueuePoolItem(sourceTemplate);
        }
        else
        {
            GameObject.Destroy(sourceTemplate.gameObject);
        }

    }

    public void returnObjects(List<GameObject> objectsToReturn)
    {
        for (int x = 0; x < objectsToReturn.Count; x++)
        {
            this.returnObject(objectsToReturn[x]);
        }
    }

    private void enqueuePoolItem(MonoBehaviourThatPools item)
    {
        // Deactivated before queuing so idle instances neither render nor run their updates.
        item.gameObject.SetActive(false);
        getPoolQueueWithKey(item.poolKey()).Enqueue(item);
    }

    private void addActiveItem(MonoBehaviourThatPools item)
    {
        getActiveListWithKey(item.poolKey()).Add(item);
    }

    private void removeActiveItem(MonoBehaviourThatPools item)
    {
        getActiveListWithKey(item.poolKey()).Remove(item);
    }

    private Queue<MonoBehaviourThatPools> getPoolQueueWithKey(string key)
    {
        Queue<MonoBehaviourThatPools> item = null;

        if (objectPool.TryGetValue(key, out item))
        {
            return item;
        }

        objectPool[key] = new Queue<MonoBehaviourThatPools>();

        return objectPool[key];
    }

    private List<MonoBehaviourThatPools> getActiveListWithKey(string key)
    {
        List<MonoBehaviourThatPools> item = null;

        if (activeItems.TryGetValue(key, out item))
        {
            return item;
        }

        activeItems[key] = new List<MonoBehaviourThatPools>();

        return activeItems[key];
    }

	public void returnAllObjects()
	{
		if ( activeItems.Count == 0 )
		{
			return;
		}

		foreach( var pair in activeItems)
		{
			// Walks backwards because returnObject removes each item from this same list; the
			// Clear afterwards drops the emptied lists.
			for ( int i = pair.Value.Count - 1; i >= 0; i--)
			{
				returnObject(pair.Value[i]);
			}
		}

		activeItems.Clear();
	}

    public void returnInactiveObjects()
    {
        if (activeItems.Count == 0)
        {
            return;
        }

        foreach (var pair in activeItems)
        {
            for (int i = pair.Value.Count - 1; i >= 0; i--)
            {
                // Picks up objects that were deactivated elsewhere without being returned;
                // iterates backwards because returnObject removes from this list.
                if (!pair.Value[i].gameObject.activeSelf)
                {
                    returnObject(pair.Value[i]);
                }
            }
        }
    }

    //end of pooling methods
    //debug and support

    public int pooledObjectsCount(GameObject sourceObject)
    {
        MonoBehaviourThatPools sourceTemplate = sourceObject.GetComponent<MonoBehaviourThatPools>();

        if (sourceTemplate == null)
        {
            MDebug.LogError("[MonoBehaviourObjectPool] Universal Object Pool only works with types that inherit from MonoBehaviourThatPools: [" + sourceObject.name + "]");
            return 0;
        }

        // An unseen key gets a new empty queue and reports 0.
        Queue<MonoBehaviourThatPools> theQueue = getPoolQueueWithKey(sourceTemplate.poolKey());
        return theQueue.Count;
    }

    public int activeObjectsCount(GameObject sourceObject)
    {
        MonoBehaviourThatPools sourceTemplate = sourceObject.GetComponent<MonoBehaviourThatPools>();

        if (sourceTemplate == null)
        {
            MDebug.LogError("[MonoBehaviourObjectPool] Universal Object Pool only works with types that inherit from MonoBehaviourThatPools: [" + sourceObject.name + "]");
            return 0;
        }

        List<MonoBehaviourThatPools> theList = getActiveListWithKey(sourceTemplate.poolKey());
        return theList.Count;
    }

}
