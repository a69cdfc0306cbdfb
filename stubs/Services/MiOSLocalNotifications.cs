// Stand-in for the game's MiOSLocalNotifications, which hands on to iOS local notifications (there is no iOS notification centre on this machine): a stand-in with no app badge, so there is never a badge number to reset.
using UnityEngine;

public static class MiOSLocalNotifications
{
    public static void resetLocalNotificationBadge()
    {
        Debug.Log("[MiOSLocalNotifications] No iOS notification centre here: no badge to reset");
    }
}
