/*
 * Boots the CraftingController singleton: bootstrap registers its command handlers, and
 * bootstrapDidComplete loads saved state. If the controller is missing, an error is logged and
 * bootstrap's completion is never called.
 */
using System;

public sealed class CraftingControllerBooter : BootableMonoBehaviour
{
    private CraftingController itemToBoot;

    public override void bootstrap(Action completion)
    {
        itemToBoot = CraftingController.instance;

        if (itemToBoot == null)
        {
            MDebug.LogError("[CraftingControllerBooter] Cannot find CraftingController to boot it.");
            return;
        }

        itemToBoot.bootstrap();
        completion();
    }

    public override void bootstrapDidComplete(Action completion)
    {
        if (itemToBoot != null)
        {
            itemToBoot.bootstrapDidComplete();
        }
        completion();
    }
}
