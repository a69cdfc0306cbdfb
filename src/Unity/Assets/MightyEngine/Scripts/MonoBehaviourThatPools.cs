/*
 * Base class for pooled components. Subclasses override the enter and exit hooks. returnSelfToPool
 * hands the object back to its assigned pool or, when none is assigned, destroys its GameObject.
 */
using UnityEngine;

public class MonoBehaviourThatPools : MonoBehaviour
{
    private MonoBehaviourObjectPool assignedPool;

    public virtual void OnExitPool(MonoBehaviourObjectPool pool)
    {
    }

    public virtual bool OnEnterPool(MonoBehaviourObjectPool pool)
    {
        return true;
    }

    public void assignPool(MonoBehaviourObjectPool pool)
    {
        assignedPool = pool;
    }

    public string poolKey()
    {
        return gameObject.name;
    }

    public virtual void returnSelfToPool()
    {
        if (assignedPool != null)
        {
            assignedPool.returnObject(this);
            return;
        }

        Destroy(gameObject);
    }
}
