/*
 * Splits a map section horizontally into evenly spaced buckets and sorts its SVG images and Text
 * objects into them by world x, so whole strips of the map can be switched on and off together.
 * fillBuckets builds the buckets between the section's left and right edge markers. Callers then
 * switch buckets with tryChangeState and can move the texts up the hierarchy with elevateText.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SVGImporter;

[System.Serializable]
public sealed class MapRenderCullingBucket
{
    public Transform baseTransform;
    /// <summary>
    /// Half the bucket width. A bucket covers x from its center minus this value up to, but not
    /// including, its center plus this value, so adjacent buckets don't overlap.
    /// </summary>
    public float xExtent;
    
        
    public List<GameObject>       things = new List<GameObject>();
    public List<GameObject>   textThings = new List<GameObject>();
    
    /// <summary>
    /// Starts true, matching the state of the collected objects when they are assumed active.
    /// tryChangeState compares against it.
    /// </summary>
    bool currentlyActive = true;

    public MapRenderCullingBucket(Transform aTransform)
    {
        baseTransform = aTransform;
    }    
    
    /// <summary>
    /// Rejects objects outside the bucket's x range and any object carrying MapRenderDoNotCull.
    /// </summary>
    public bool addThing(Transform thing)
    {
        if (thing.position.x < (baseTransform.position.x - xExtent))
        {
            return false;
        }
            
        if (thing.position.x >= (baseTransform.position.x + xExtent))
        {
            return false;
        }

        if (thing.GetComponent<MapRenderDoNotCull>() != null)
        {
            return false;
        }
        
        things.Add(thing.gameObject);
        
        return true;    
    }
    
    public bool addTextThing(Transform thing)
    {
        if (thing.position.x < (baseTransform.position.x - xExtent))
        {
            return false;
        }
            
        if (thing.position.x >= (baseTransform.position.x + xExtent))
        {
            return false;
        }

        if (thing.GetComponent<MapRenderDoNotCull>() != null)
        {
            return false;
        }
        
        textThings.Add(thing.gameObject);
        
        return true;    
    }
    
    /// <summary>
    /// Skips the loops when the state already matches.
    /// </summary>
    public void tryChangeState(bool isActive)
    {
        if (currentlyActive == isActive)
        {
            return;
        }
        
        setActive(isActive);
    }
    
    public void setActive(bool isActive)
    {
        currentlyActive = isActive;
        
        for (int i = 0; i < things.Count; i++)
        {
            things[i].SetActive(isActive);    
        }
        for (int i = 0; i < textThings.Count; i++)
        {
            textThings[i].SetActive(isActive);    
        }
    }
    
    /// <summary>
    /// Reparents the texts to the bucket node's parent and makes them last sibling, so UI drawing
    /// puts them above their new siblings. They are still switched along with the bucket.
    /// </summary>
    public void elevateText()
    {
        for (int i = 0; i < textThings.Count; i++)
        {
            textThings[i].transform.SetParent(this.baseTransform.parent);    
            textThings[i].transform.SetAsLastSibling();
        }
    }
    
    public void toggle()
    {
        setActive(!currentlyActive);    
    }
}
public sealed class MapRenderCullingController : MonoBehaviour
{
    public int bucketCount = 10;
    public bool allowTextElevation = true;
    public List<MapRenderCullingBucket> bucketList = new List<MapRenderCullingBucket>();

    void clearBuckets()
    {
        for (int i = 0; i < bucketList.Count; i++)
        {
            DestroyImmediate(bucketList[i].baseTransform.gameObject);    
        }
        
        bucketList.Clear();
    }
    
    
    public void elevateText()
    {
        if(allowTextElevation)
        {
            for (int i = 0; i < bucketList.Count; i++)
            {
                bucketList[i].elevateText();    
            }
        }
        
    }

    /// <summary>
    /// Example: a left edge at x 0, a right edge at 900 and 10 buckets give a jump of 100, centers
    /// at 0, 100, up to 900, and extents of 50. Anything left of -50, or at 950 or beyond, lands in
    /// no bucket.
    /// </summary>
    public void fillBuckets()
    {
        // Destroys the previous bucket nodes immediately so a rebuild leaves none behind. With no
        // MapSection the list stays empty.
        clearBuckets();
        
        MapSection section = GetComponent<MapSection>();
        
        if (section == null)
        {
            return;
        }
        
        Vector3 nextNode = section.leftEdge.position;
        
        float span = section.rightEdge.position.x  - section.leftEdge.position.x;
        
        float jump = span/(bucketCount - 1);
    
        for (int i = 0; i < bucketCount; i++)
        {
            GameObject newObj = new GameObject("MapCullingNode_"+i);
            
            newObj.transform.parent = this.transform;        
            
            newObj.transform.position = nextNode;
            
            nextNode.x += jump;
            
            MapRenderCullingBucket newBucket = new MapRenderCullingBucket(newObj.transform);
            
            newBucket.xExtent = jump/2f;
            
            bucketList.Add(newBucket);
            
        }
    
    
        SVGImage[] foundImages = GetComponentsInChildren<SVGImage>(true);
        
        for (int i = 0; i < foundImages.Length; i++)
        {
            for (int j = 0; j < bucketList.Count; j++)
            {
                if(bucketList[j].addThing(foundImages[i].transform))
                {
                    continue;
                }
            }
        }
        
        Text[] foundTexts = GetComponentsInChildren<Text>(true);
        
        for (int i = 0; i < foundTexts.Length; i++)
        {
            for (int j = 0; j < bucketList.Count; j++)
            {
                if(bucketList[j].addTextThing(foundTexts[i].transform))
                {
                    continue;
                }
            }
        }
    }
}

/// <summary>
/// Marker component: objects that carry it are kept out of every bucket.
/// </summary>
public sealed class MapRenderDoNotCull : MonoBehaviour
{
}
