/*
 * Boots a SegmentController, using the assigned one or else the singleton instance, then calls
 * completion; with neither available it logs an error and never calls completion.
 */
using System;

using UnityEngine;

public sealed class SegmentControllerBooter : BootableMonoBehaviour
{
   #region API

   public SegmentController itemToBoot;


   public override void bootstrap (Action completion)
   {
      if (itemToBoot == null)
      {
         itemToBoot = SingletonMono<SegmentController>.instance;
      }

      if (itemToBoot == null)
      {
         MDebug.LogError ("[SegmentControllerBooter] Cannot find SegmentController to boot it.");
         return;
      }

      itemToBoot.bootstrap ();

      completion ();
   }

   #endregion
}
