/*
 * Singleton that maps prefab names to prefabs and hands out pooled instances through one
 * MonoBehaviourObjectPool, whose returned objects are parented under the factory. bootstrap must
 * run before name lookups in play mode, since it fills the name map. Outside play mode,
 * pooledObject(string) and returnPooledObject bypass the pool and instantiate or destroy directly.
 */
using System.Collections.Generic;

using UnityEngine;

public sealed class ObjectFactory : SingletonMono<ObjectFactory> {
    public List<GameObject> listOfPrefabs;
    private Dictionary<string, GameObject> prefabMap = new Dictionary<string, GameObject>();
    private MonoBehaviourObjectPool objectPool = new MonoBehaviourObjectPool();

    /*
     * Called right after Awake()
     */
    public void bootstrap()
    {
        objectPool.containerParent = this.transform;
        fillMap();
    }

    // gets any prefab with a MonoBehaviourThatPools on it
    public GameObject pooledObject(string objectKey)
    {
        // Outside play mode, instances are created straight from the list with a case-insensitive
        // name match and are not tracked by the pool; with no match the call falls through to the
        // map lookup.
        if (!Application.isPlaying)
        {
            for (int i = 0; i < listOfPrefabs.Count; i++)
            {
                if (listOfPrefabs[i].name.ToLower() == objectKey.ToLower())
                {
                    GameObject prefab = listOfPrefabs[i];
                    GameObject returnValue = (GameObject)GameObject.Instantiate(prefab);
                    returnValue.name = prefab.name;
                    returnValue.SetActive(true);

                    return returnValue;
                }
            }
        }

        GameObject thePrefab = prefabWithName(objectKey);
        // A failed lookup gives a null prefab, which makes nextObjectThatMatches return null.
        return objectPool.nextObjectThatMatches(thePrefab);
    }

    // gets any prefab with a MonoBehaviourThatPools on it
    public GameObject pooledObject(GameObject thePrefab)
    {
        return objectPool.nextObjectThatMatches(thePrefab);
    }
    // Assumes original prefab has MonoBehaviourThatPools on it too (just use the Prefab...)
    public void returnPooledObject(GameObject theObject)
    {
        if (Application.isPlaying)
        {
            objectPool.returnObject(theObject);
        }
        else
        {
            // DestroyImmediate is used because Destroy cannot run outside play mode.
            DestroyImmediate(theObject);
        }
    }

    public void returnPooledObjects(List<GameObject> theObjects)
    {
        objectPool.returnObjects(theObjects);
    }

    public GameObject prefabWithName(string theName)
    {
        GameObject temp = null;

        // Keys were lowercased in fillMap, so "Spark" and "spark" find the same prefab.
        if (!prefabMap.TryGetValue(theName.ToLower(), out temp))
        {
            MDebug.LogError("[ObjectFactory] Cannot find prefab with name: '" + theName + "'. Returning null");
            return null;
        }

        return temp;
    }

    public int pooledObjectsCount(GameObject thePrefab)
    {
        return this.objectPool.pooledObjectsCount(thePrefab);
    }

    public int activeObjectsCount(GameObject thePrefab)
    {
        return this.objectPool.activeObjectsCount(thePrefab);
    }
    //end of obkect factory methods.  below are support methods.

    private void fillMap()
    {
        string lastObjectName = "none";
        for (int i = 0; i < listOfPrefabs.Count; i++)
        {
            if (listOfPrefabs[i] == null)
            {
                // Null slots are skipped; the message names the previous valid entry so the gap
                // can be found in the inspector list.
                MDebug.LogError("[ObjectFactory] NULL PREFAB IN OBJECT FACTORY! (right after: '" + lastObjectName + "')");
                continue;
            }

            // A later prefab with the same lowercased name replaces an earlier one.
            prefabMap[listOfPrefabs[i].name.ToLower()] = listOfPrefabs[i];
            lastObjectName = listOfPrefabs[i].name;
        }
    }
}
