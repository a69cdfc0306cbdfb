/*
 * Instantiates each prefab in its list once, naming every instance after its prefab, and then
 * calls completion on the next frame. Null entries are logged and skipped; a second bootstrap call
 * creates nothing and calls completion right away.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class BuildTimePrefabulator : MonoBehaviour
{
    public List<GameObject> prefabs = new List<GameObject>();

    private bool hasBooted;

    public void bootstrap(Action completion)
    {
        if (hasBooted)
        {
            if (completion != null)
            {
                completion();
            }
            return;
        }

        hasBooted = true;
        int made = 0;
        for (int i = 0; i < prefabs.Count; i++)
        {
            GameObject prefab = prefabs[i];
            if (prefab == null)
            {
                MDebug.LogError(string.Format("[BuildTimePrefabulator] There is a missing prefab at index: '{0}'", i), this);
                continue;
            }

            GameObject instance = Instantiate(prefab);
            // Renaming removes the (Clone) suffix Unity adds to instantiated objects.
            instance.name = prefab.name;
            made++;
        }

        MDebug.Log(string.Format("[BuildTimePrefabulator] Made {0} objects from prefabs", made));
        if (completion != null)
        {
            AnimationHelper.playOnNextFrame(this, completion);
        }
    }
}
