/*
 * Replays first-time onboarding from a wiped save. The first step erases player prefs, the cached
 * config, game state, notifications and cloud save, then starts onboarding. Each later step
 * presses the expected control on whichever onboarding, gameplay or result panel is showing,
 * taking the first match. The test ends when the success panel's map button is pressed, or, after
 * an error is recorded, at the first step that matches no known panel.
 */
using UnityEngine;

public sealed class AutotestOnboarding : IScriptableAutotest
{
    private bool testComplete;
    /// <summary>
    /// Gates the one-time wipe; resetTest clears it so each run starts again from an empty save.
    /// </summary>
    private bool gameStateHasBeenReset;
    private int highLevel;

    public AutotestOnboarding()
    {
    }

    public void resetTest()
    {
        this.testComplete = false;
        this.gameStateHasBeenReset = false;
    }

    public bool testIsComplete()
    {
        return this.testComplete;
    }

    private void resetGameState()
    {
        PlayerPrefs.DeleteAll();
        ConfigurationController.sandblastCachedConfig();
        GameStateController.lockAll();
        GameStateController.instance.deleteAll();
        NotificationServer.instance.clearAllNotifications();
        PlatformSpecificCloudSave.instance.deleteAll();
        this.gameStateHasBeenReset = true;
    }

    public string testStatus()
    {
        return string.Empty;
    }

    public void processNextStep()
    {
        if (!this.gameStateHasBeenReset)
        {
            this.resetGameState();
            // Onboarding starts in the same call as the wipe, so the next call already looks for
            // its first panel.
            OnboardingV3Panel.startOnboarding();
        }
        else if (AutotestScriptController.tryActionOnPanel("OpeningAnimaticPanel", "wait...", 1f, false))
        {
        }
        else if (AutotestScriptController.tryActionOnPanel("PlayfieldHighlightPanel", "continue", 1f, false))
        {
        }
        else if (AutotestScriptController.tryActionOnPanel("GameViewDelegate", "Autoplay til panel Change", 1f, false))
        {
        }
        else if (AutotestScriptController.tryActionOnPanel("OnboardingV3PanelAutotest", "[tryItButton]", 1f, false))
        {
        }
        else if (AutotestScriptController.tryActionOnPanel("GameOverSkipSequence", "wait...", 1f, false))
        {
        }
        else if (AutotestScriptController.tryActionOnPanel("continuePanel", "[closeButton]", 1f, false))
        {
        }
        else if (AutotestScriptController.tryActionOnPanel("gameFailPanel", "[retryButton]", 1f, false))
        {
        }
        else if (AutotestScriptController.tryActionOnPanel("gameSuccessPanel", "[mapButton]", 1f, false))
        {
            // Pressing the success panel's map button is the only successful finish; a failed
            // level goes through the retry branch above and loops.
            this.testComplete = true;
        }
        else
        {
            // There is no retry budget here: the first step that matches no panel ends the test.
            SingletonMono<AutotestScriptController>.instance.setTestError(string.Format("[AutotestPlayHighestLevel] trying to play level {0}, got lost in the UI panel:{1}", this.highLevel, AutotestScriptController.currentPanelName()));
            MDebug.LogYellow("DUNNO WHAT TO DO!", null);
            this.testComplete = true;
        }
    }

    private void chooseLevel()
    {
        // If the highest unlocked level has no map button yet, this call only scrolls the map
        // there, and a later call presses it, e.g. LevelButton-[7] for level 7.
        this.highLevel = SingletonMono<LevelController>.instance.highestLevelUnlocked();
        if (SingletonMono<MapController>.instance.buttonForHighestUnlockedLevel() == null)
        {
            SingletonMono<MapController>.instance.scrollToLevelIndex(this.highLevel, false, false);
        }
        else
        {
            string action = string.Format("LevelButton-[{0}]", this.highLevel.ToString());
            SingletonMono<AutotestScriptController>.instance.tryAction(new PanelTestAction("MapPanel", action, 1f, false));
        }
    }
}
