/*
 * Boots the local notification controller inside the boot sequence, falling back to the singleton
 * when no instance is assigned. Each phase forwards to the controller and then calls completion.
 */
using UnityEngine;
using System;

public class LocalNotificationControllerBooter : BootableMonoBehaviour
{
  public LocalNotificationController itemToBoot;

  public override void bootstrap(Action completion)
  {
    if (this.itemToBoot == null)
    {
      this.itemToBoot = LocalNotificationController.instance;
    }

    if (this.itemToBoot == null)
    {
      MDebug.LogError("[LocalNotificationControllerBooter] Cannot find LocalNotificationController to boot it.");
      // completion is not called on this path.
      return;
    }

    this.itemToBoot.bootstrap();
    completion();
  }

  public override void bootstrapDidComplete(Action completion)
  {
    if (this.itemToBoot == null)
    {
      this.itemToBoot = LocalNotificationController.instance;
    }

    this.itemToBoot.bootstrapDidComplete();
    completion();
  }
}
