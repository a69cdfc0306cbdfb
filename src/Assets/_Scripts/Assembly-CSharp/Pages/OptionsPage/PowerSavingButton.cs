using UnityEngine;

public sealed class PowerSavingButton : MonoBehaviour
{
    private const string powerSavingKey = "power saving";

    public GameObject onIndicator;

    public GameObject offIndicator;

    public static void applyPowerSavingSetting()
    {
        bool isSaving = isPowerSaving();
        int frameRate = isSaving
            ? EnvironmentController.intForKey("power saving frame rate", 30)
            : EnvironmentController.intForKey("normal frame rate", 60);
        Application.targetFrameRate = frameRate;
        MDebug.Log("[PowerSavingButton] power saving " + (isSaving ? "on" : "off") + ", frame rate " + frameRate);
    }

    private void OnEnable()
    {
        updateDisplay();
    }

    public void buttonWasPressed()
    {
        bool isSaving = !isPowerSaving();
        GameStateController.setPlayerBoolForKey(powerSavingKey, isSaving);
        GameStateController.save();
        PiffleAnalyticsController.instance.logNonCriticalEvent("OPTIONS_BATTERY");
        applyPowerSavingSetting();
        updateDisplay();
    }

    private static bool isPowerSaving()
    {
        return GameStateController.playerBoolForKey(powerSavingKey, EnvironmentController.boolForKey("power saving default", false));
    }

    private void updateDisplay()
    {
        bool isSaving = isPowerSaving();
        if (onIndicator != null)
        {
            onIndicator.SetActive(isSaving);
        }
        if (offIndicator != null)
        {
            offIndicator.SetActive(!isSaving);
        }
    }
}
