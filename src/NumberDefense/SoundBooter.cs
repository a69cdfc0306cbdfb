/*
 * Boots sound by handing the completion callback to the SoundController singleton.
 */
using UnityEngine;


public sealed class SoundBooter : BootableMonoBehaviour
{	
    public override void bootstrap(System.Action complete)
    {
		SingletonMono<SoundController>.instance.bootstrap(complete);
    }
}
