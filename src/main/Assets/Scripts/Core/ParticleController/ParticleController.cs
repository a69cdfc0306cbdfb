/*
 * Plays named particle effects defined in a ParticleLibrary prefab that bootstrap loads
 * asynchronously. Once it has loaded, events are indexed by lower-cased ID and, if prepoolCount is
 * positive, prepooled over several frames. The play methods resolve a key through setUpEvent,
 * which also culls by device quality, get a pooled system from the ParticleEvent, and register
 * looping systems under a GUID that stopLoopingParticles later releases. playEventInUI renders an
 * effect into a RawImage through a pooled UIParticleCamera that the system's completion callback
 * returns. Until the library has loaded, every play call returns null.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public sealed class ParticleController : SingletonMono<ParticleController>
{
    [AssetProxy (typeof(ParticleLibrary))]
    public AssetProxy particleLibraryPrefab;
    /// <summary>
    /// Null until the asynchronous load in bootstrap succeeds; every play and lookup path returns
    /// early while it is null.
    /// </summary>
    private ParticleLibrary particleLibrary;

    public Transform testSource;

    public RenderTexture particleTexture;
    public Camera particleCam;

    public UIParticleCamera uiParticleCamPrefab;
    public Vector3 uiParticleCamPosition;

    /// <summary>
    /// Number of instances prepooled for each event in the library; zero or less skips prepooling.
    /// </summary>
    public int prepoolCount = 3;
    /// <summary>
    /// Entries are matched with StartsWithFast against an event's stored eventID; a match makes
    /// setUpEvent drop the event at LOW quality, and the next list does the same at MED.
    /// </summary>
    public List<string> particlesToCullOnLow = new List<string>();
    public List<string> particlesToCullOnMedium = new List<string>();

    /// <summary>
    /// Keyed by lower-cased eventID so lookups ignore case.
    /// </summary>
    private Dictionary<string, ParticleEvent> eventMap = new Dictionary<string, ParticleEvent>();
    /// <summary>
    /// Running looping systems by the GUID the play methods returned, so stopLoopingParticles can
    /// send them back to the pool.
    /// </summary>
    private Dictionary<string, PoolableParticleSystem> loopingParticles = new Dictionary<string, PoolableParticleSystem>();

    private Queue<UIParticleCamera> uiParticlePool = new Queue<UIParticleCamera>();

    public void bootstrap()
    {
        // With no camera assigned, the tagged object is looked up; if none is found or it has no
        // Camera, bootstrap returns and the library is never loaded.
        if (particleCam == null)
        {
            GameObject camGO = GameObject.FindGameObjectWithTag("ParticleCamera");
            if (camGO == null)
            {
                return;
            }
            particleCam = camGO.GetComponent<Camera>();

            if (SingletonMono<ParticleController>.instance.particleCam == null)
            {
                return;
            }
        }

        // Stays off until showParticles is given an image.
        particleCam.enabled = false;

        // A null loaded asset leaves particleLibrary null, so every play call keeps returning
        // null.
        particleLibraryPrefab.LoadAssetAsync<GameObject>(false, delegate(GameObject loadedAsset) {
            if (loadedAsset != null)
            {
                GameObject particleLibGO = GameObject.Instantiate(loadedAsset) as GameObject;
                particleLibGO.transform.parent = this.transform.parent;

                particleLibrary = particleLibGO.GetComponent<ParticleLibrary>();
                this.fillMap();

                if (this.prepoolCount > 0)
                {
                    StartCoroutine(preloadPool());
                }
            }
        });
    }

    IEnumerator preloadPool()
    {
        // Waits one frame, then prepools one event per frame to spread the cost.
        yield return null;

        GameObject[] pooledObjects = new GameObject[prepoolCount];
        for (int i = 0; i < particleLibrary.events.Count; i ++)
        {
            // All prepoolCount objects for an event are taken out before any is returned, so that
            // many instances are out at once; the array is reused for every event.
            for (int j = 0; j < prepoolCount; j ++)
            {
                pooledObjects[j] = SingletonMono<ObjectFactory>.instance.pooledObject(
                    particleLibrary.events[i].system.gameObject);
            }
            for (int j = 0; j < prepoolCount; j ++)
            {
                pooledObjects[j].GetComponent<PoolableParticleSystem>().returnSelfToPool();
            }

            yield return null;
        }
    }

    /// <summary>
    /// A null image turns the particle camera off. Otherwise a 1024x1024 render texture with a
    /// 16-bit depth buffer is created on first use and set as the camera target, and the image
    /// shows that texture.
    /// </summary>
    public static void showParticles(RawImage image)
    {
        if (image == null)
        {
            SingletonMono<ParticleController>.instance.particleCam.enabled = false;
            return;
        }

        if (SingletonMono<ParticleController>.instance.particleTexture == null)
        {
            SingletonMono<ParticleController>.instance.particleTexture = new RenderTexture(1024, 1024, 16);
            SingletonMono<ParticleController>.instance.particleTexture.name = "Particle RenderTexture";
            SingletonMono<ParticleController>.instance.particleTexture.Create();

            SingletonMono<ParticleController>.instance.particleCam.targetTexture = SingletonMono<ParticleController>.instance.particleTexture;
        }

        SingletonMono<ParticleController>.instance.particleCam.enabled = true;
        image.texture = SingletonMono<ParticleController>.instance.particleTexture;
    }

    public void testParticleEvent(string eventKey)
    {
        if (testSource == null)
        {
            MDebug.LogError("[ParticleController] NO TEST SOURCE!");
            return;
        }
        this.playParticleEventAtSource(eventKey, testSource);
    }

    /// <summary>
    /// Returns a GUID only for looping systems; null means not in play mode, no library, a missing
    /// or culled event, or a one-shot system. Callers keep the GUID to stop the loop later.
    /// </summary>
    public string playParticleEventAtSource(string eventKey, Transform source, float rotation = 0, System.Action systemCompletion = null)
    {
        if (!Application.isPlaying)
        {
            return null;
        }

        if (particleLibrary == null)
        {
            return null;
        }

        ParticleEvent theEvent = this.setUpEvent(eventKey);
        if (theEvent == null)
        {
            return null;
        }

        // The loop flag comes from the prefab's main module and decides both how the system is
        // started and whether it is tracked.
        bool looping = theEvent.system.main.loop;
        PoolableParticleSystem ps = theEvent.playEventAtSource(source, looping, rotation);

        ps.completion = systemCompletion;

        string poolID = null;
        if (looping)
        {
            poolID = System.Guid.NewGuid().ToString();
            loopingParticles.Add(poolID, ps);
        }

        return poolID;
    }

    /// <summary>
    /// Same checks and return values as playParticleEventAtSource, but the pooled system is placed
    /// under source through childToSource.
    /// </summary>
    public string playParticleEventAsChildOfSource(string eventKey, Transform source, float rotation = 0, System.Action systemCompletion = null)
    {
        if (!Application.isPlaying)
        {
            return null;
        }

        if (particleLibrary == null)
        {
            return null;
        }

        ParticleEvent theEvent = this.setUpEvent(eventKey);
        if (theEvent == null)
        {
            return null;
        }

        bool looping = theEvent.system.main.loop;
        PoolableParticleSystem ps = theEvent.playEventAsChildOfSource(source, looping, rotation);

        ps.completion = systemCompletion;

        string poolID = null;
        if (looping)
        {
            poolID = System.Guid.NewGuid().ToString();
            loopingParticles.Add(poolID, ps);
        }

        return poolID;
    }

    /// <summary>
    /// Resolves a key to a playable event or null, logging missing keys and null systems. Culling
    /// applies only at LOW and MED quality, each with its own list; other levels never cull.
    /// </summary>
    private ParticleEvent setUpEvent(string eventKey)
    {
        if (particleLibrary == null)
        {
            return null;
        }

        ParticleEvent theEvent = this.eventWithKey(eventKey);
        if (theEvent == null)
        {
            MDebug.LogError("[ParticleController] CANNOT FIND PARTICLE EVENT WITH KEY: [" + eventKey + "]");
            return null;
        }

        if (theEvent.system == null)
        {
            MDebug.LogError("[ParticleController] PARTICLE EVENT WITH KEY HAS NULL SYSTEM: [" + eventKey + "]");
            return null;
        }

        if (DeviceInfo.deviceQuality == DeviceInfo.QualityLevel.LOW)
        {
            for (int i = 0; i < particlesToCullOnLow.Count; i ++)
            {
                if (theEvent.eventID.StartsWithFast(particlesToCullOnLow[i]))
                {
                    return null;
                }
            }
        }
        else if (DeviceInfo.deviceQuality == DeviceInfo.QualityLevel.MED)
        {
            for (int i = 0; i < particlesToCullOnMedium.Count; i ++)
            {
                if (theEvent.eventID.StartsWithFast(particlesToCullOnMedium[i]))
                {
                    return null;
                }
            }
        }

        return theEvent;
    }

    /// <summary>
    /// Null, empty or unknown IDs are ignored, so a second call with the same ID does nothing.
    /// </summary>
    public void stopLoopingParticles(string poolID)
    {
        if (!string.IsNullOrEmpty(poolID) && loopingParticles.ContainsKey(poolID))
        {
            loopingParticles[poolID].returnSelfToPool();
            loopingParticles.Remove(poolID);
        }
    }

    private ParticleEvent eventWithKey(string eventKey)
    {
        if (particleLibrary == null)
        {
            return null;
        }

        // Fills the map on demand when it is still empty at lookup time.
        if (eventMap.Count == 0)
        {
            this.fillMap();
        }

        ParticleEvent resultEvent = null;
        if (eventMap.TryGetValue(eventKey.ToLower(), out resultEvent))
        {
            return resultEvent;
        }

        return null;
    }

    private void fillMap()
    {
        if (particleLibrary == null)
        {
            return;
        }

        for (int i = 0; i < particleLibrary.events.Count; i ++)
        {
            // Indexer assignment lets a later event replace an earlier one whose ID differs only
            // by case, instead of throwing.
            eventMap[particleLibrary.events[i].eventID.ToLower()] = particleLibrary.events[i];
        }
    }

    public int getEventCount()
    {
        if (particleLibrary == null)
        {
            return 0;
        }

        return particleLibrary.events.Count;
    }

    public ParticleEvent getEventAtIndex(int index)
    {
        if (particleLibrary == null)
        {
            return null;
        }

        // Out-of-range indexes return null rather than throwing.
        if (index < 0 || index >= particleLibrary.events.Count)
        {
            return null;
        }

        return particleLibrary.events[index];
    }

    /// <summary>
    /// Reuses a pooled camera when one exists; otherwise creates one and first moves the stored
    /// position 50 units further along x, so each new camera gets its own spot: starting at x 0,
    /// the first sits at 50 and the second at 100.
    /// </summary>
    private UIParticleCamera nextUIParticleCamera()
    {
        if (uiParticlePool.Count > 0)
        {
            return uiParticlePool.Dequeue();
        }

        GameObject camGO = GameObject.Instantiate(uiParticleCamPrefab.gameObject) as GameObject;
        uiParticleCamPosition.x += 50;
        camGO.transform.position = uiParticleCamPosition;
        return camGO.GetComponent<UIParticleCamera>();
    }

    private void returnUICameraToPool(UIParticleCamera theCam)
    {
        theCam.prepareForPool();
        uiParticlePool.Enqueue(theCam);
    }

    /// <summary>
    /// setUpEvent is checked first so a missing or culled event takes no camera from the pool. The
    /// camera is prepared with the destination image, the effect plays at its centerSource, and the
    /// system's completion callback returns the camera to the pool.
    /// </summary>
    public static string playEventInUI(string particleKey, RawImage particleDestinationImage)
    {
        if (SingletonMono<ParticleController>.instance.particleLibrary == null)
        {
            return null;
        }

        if (SingletonMono<ParticleController>.instance.setUpEvent(particleKey) == null)
        {
            return null;
        }

        UIParticleCamera theCam = SingletonMono<ParticleController>.instance.nextUIParticleCamera();
        theCam.prepareForParticles(particleDestinationImage);
        string poolID = SingletonMono<ParticleController>.instance.playParticleEventAtSource(particleKey, theCam.centerSource, 0, 
            delegate() {
                SingletonMono<ParticleController>.instance.returnUICameraToPool(theCam);
            }
        );
        return poolID;
    }
}

public sealed class ParticleControllerBooter : BootableMonoBehaviour
{
    /// <summary>
    /// Calls completion straight after bootstrap, which only starts the asynchronous library load,
    /// so boot continues before particles can play.
    /// </summary>
    public override void bootstrap(System.Action completion)
    {
        SingletonMono<ParticleController>.instance.bootstrap();
        completion();
    }
}
