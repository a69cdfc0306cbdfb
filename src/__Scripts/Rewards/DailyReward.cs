/*
 * Grants one powerup stack, formatted as "id:count", through the chest-open panel and passes the
 * completion callback to it, or logs an error and invokes the callback directly when the
 * chest-open flow is off.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class DailyReward : MonoBehaviour
{
    public int count = 2;
    public string powerupId = string.Empty;

    public void reward(System.Action completion)
    {
        if (ChestOpenPanel.useChestOpen())
        {
            List<string> powerupList = new List<string>();
            powerupList.Add($"{powerupId}:{count}");
            ChestOpenPanel.showChestOpen(powerupList, "timedreward", BoxType.standard, completion);
            return;
        }
        MDebug.LogError("[DailyReward] Attempting to award items from old award panel code flow which has been removed!");
        completion?.Invoke();
    }
}
