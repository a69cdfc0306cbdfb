/*
 * Boot step that runs ObjectFactory.bootstrap and then calls completion; if no factory instance
 * exists it logs an error and returns without calling completion.
 */
using UnityEngine;

public sealed class ObjectFactoryBooter : BootableMonoBehaviour 
{
    override public void bootstrap(System.Action completion)
    {
        ObjectFactory ourFactory = SingletonMono<ObjectFactory>.instance;

        if (ourFactory == null)
        {
            MDebug.LogError("[ObjectFactoryBooter] Cannot find ObjectFactory to boot it.");
            return;
        }

        ourFactory.bootstrap();
        completion();
    }
}
