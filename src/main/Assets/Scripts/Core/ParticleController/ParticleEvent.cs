/*
 * Pairs an event ID with a ParticleSystem prefab and plays it: both methods take a pooled copy of
 * the system's GameObject from ObjectFactory, place it at or as a child of the source with the
 * given rotation, and start it with !looping. Being Serializable lets ParticleLibrary list these
 * in the Inspector.
 */
using UnityEngine;

[System.Serializable]
public sealed class ParticleEvent
{
	public string eventID;
	public ParticleSystem system;

    public PoolableParticleSystem playEventAtSource(Transform source, bool looping, float rotation = 0)
    {
        GameObject pooledGO = SingletonMono<ObjectFactory>.instance.pooledObject(system.gameObject);
        PoolableParticleSystem pooledPSComponent = pooledGO.GetComponent<PoolableParticleSystem>();
        pooledPSComponent.setSource(source, rotation, -5);
        pooledPSComponent.startSystem(!looping);
        return pooledPSComponent;
    }

    public PoolableParticleSystem playEventAsChildOfSource(Transform source, bool looping, float rotation = 0)
    {
        GameObject pooledGO = SingletonMono<ObjectFactory>.instance.pooledObject(system.gameObject);
        PoolableParticleSystem pooledPSComponent = pooledGO.GetComponent<PoolableParticleSystem>();
        pooledPSComponent.childToSource(source, rotation, -1);
        pooledPSComponent.startSystem(!looping);
        return pooledPSComponent;
    }
}
