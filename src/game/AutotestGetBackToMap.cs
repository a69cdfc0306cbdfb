/*
 * Steers the UI back to the map by pressing the first escape control the current screen accepts,
 * one press per call. The static getBackToMap returns false when it just issued an action and
 * should be called again. It returns true when the map shows with no map event active, or after
 * recording an error because nothing matched. processNextStep wraps it as a standalone test that
 * completes on the first true result.
 */
using UnityEngine;

public sealed class AutotestGetBackToMap : IScriptableAutotest
{
    private bool testComplete;

    public AutotestGetBackToMap()
    {
    }

    public void resetTest()
    {
        this.testComplete = false;
    }

    public void processNextStep()
    {
        this.testComplete = getBackToMap("AutotestGetBackToMap");
    }

    public bool testIsComplete()
    {
        return this.testComplete;
    }

    public string testStatus()
    {
        return string.Empty;
    }

    public static bool getBackToMap(string callingTest = "AutotestGetBackToMap")
    {
        // Being on mapPanel is not enough: while a map event is active the escape controls below
        // are tried instead.
        if (AutotestScriptController.isOnRightPanel("mapPanel") && !SingletonMono<EventsController>.instance.mapEventIsActive())
        {
            return true;
        }
        // The rating prompt gets its no button through tryAction directly, ahead of the general
        // escape list.
        if (AutotestScriptController.isOnRightPanel("RateOurGamePanel"))
        {
            SingletonMono<AutotestScriptController>.instance.tryAction(new PanelTestAction("RateOurGamePanel", "[noButton]", 1f, false));
            return false;
        }
        // Order matters: the first control accepted wins and the rest wait for a later call, so
        // the map button is preferred over the pause and main-menu route.
        if (AutotestScriptController.attemptActionOnAnyPanel("[mapbutton]"))
        {
            return false;
        }
        if (AutotestScriptController.attemptActionOnAnyPanel("[pausebutton]"))
        {
            return false;
        }
        if (AutotestScriptController.attemptActionOnAnyPanel("[MenuButton_mainmenu]"))
        {
            return false;
        }
        if (AutotestScriptController.attemptActionOnAnyPanel("[yes]"))
        {
            return false;
        }
        if (AutotestScriptController.attemptActionOnAnyPanel("[closebutton]"))
        {
            return false;
        }
        if (AutotestScriptController.attemptActionOnAnyPanel("[openButton]"))
        {
            return false;
        }
        if (AutotestScriptController.attemptActionOnAnyPanel("[claimButton]"))
        {
            return false;
        }
        if (AutotestScriptController.attemptActionOnAnyPanel("[ContinueButton]"))
        {
            return false;
        }
        if (AutotestScriptController.attemptActionOnAnyPanel("[CrateButton1]"))
        {
            return false;
        }
        if (AutotestScriptController.attemptActionOnAnyPanel("wait..."))
        {
            return false;
        }
        if (AutotestScriptController.tryActionOnPanel("SelfieAwardPanel", "[SelfieAwardPanel]", 1f, false))
        {
            return false;
        }
        if (AutotestScriptController.tryActionOnPanel("PlayfieldHighlightPanel", "continue", 1f, false))
        {
            return false;
        }
        if (AutotestScriptController.tryActionOnPanel("LocalNotificationPermission", "[LaterButton]", 1f, false))
        {
            return false;
        }
        // Returning true after the error stops callers from looping on a screen none of these
        // controls can leave.
        SingletonMono<AutotestScriptController>.instance.setTestError(string.Format("[{0}] do not know what to do.. got lost in the UI panel:{1}", callingTest, AutotestScriptController.currentPanelName()));
        return true;
    }
}
