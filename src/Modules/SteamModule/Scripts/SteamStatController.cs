/*
 * Builds a stat description from a Command's arguments, reading index 1 as the API name, 2 as the
 * notification, and 3 as the float flag.
 */
using System;

[Serializable]
public sealed class SteamStatMeta
{
   #region API

   public string steamApiName;

   public string notificationToListenTo;

   public bool isFloatStat;


   public SteamStatMeta (Command theCommand)
   {
      int argIndex = 1;

      steamApiName = theCommand [argIndex++];

      notificationToListenTo = theCommand [argIndex++];

      isFloatStat = theCommand.boolForArg (argIndex++);
   }

   #endregion
}
