/*
 * Boots the singleton RateMeController and then calls completion; if no instance exists it logs an
 * error and returns without ever calling completion.
 */
using UnityEngine;

public sealed class RateMeControllerBooter : BootableMonoBehaviour
{
   #region API

   public override void bootstrap (System.Action completion)
   {
      var controller = SingletonMono<RateMeController>.instance;

      if (controller == null)
      {
         MDebug.LogError ("[RateMeControllerBooter] Cannot find RateMeController to boot it.");
         return;
      }

      controller.bootstrap ();

      completion ();
   }

   #endregion
}
