/*
 * Picks the frame rate from the player's power-saving flag, which defaults to the environment's
 * "power saving default" (false if unset). It then sets Unity's target frame rate to the
 * power-saving rate (30 if unset) or the normal rate (60 if unset) and logs the result.
 */
using UnityEngine;

public static class PowerSavingButton
{
    private const string powerSavingKey = "power saving";

    public static void applyPowerSavingSetting()
    {
        bool isSaving = GameStateController.playerBoolForKey(powerSavingKey, EnvironmentController.boolForKey("power saving default", false));
        int frameRate = isSaving
            ? EnvironmentController.intForKey("power saving frame rate", 30)
            : EnvironmentController.intForKey("normal frame rate", 60);
        Application.targetFrameRate = frameRate;
        MDebug.Log("[PowerSavingButton] power saving " + (isSaving ? "on" : "off") + ", frame rate " + frameRate);
    }
}
