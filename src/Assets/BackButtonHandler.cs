/*
 * Turns the Escape key, or a controller Menu press, into one back action once boot has finished.
 * handleBackButton tries handlers in a fixed priority order and stops at the first that handles
 * the press. The order is dismissable panels, the close button, the pause button, the pause panel,
 * confirmation popups, main-menu panels that return to the map, and finally a quit confirmation.
 */
using System.Collections;
using UnityEngine;

public sealed class BackButtonHandler : MonoBehaviour
{
	ControllerSupportManager supportManager;

    bool hasBooted;

	void Start () 
	{
		StartCoroutine(delayedBoot());
	}

    IEnumerator delayedBoot()
    {
        WaitForSeconds delay = new WaitForSeconds(0.5f);
        yield return delay;

        // Polls every half second until the game has booted and the menu controller exists, and
        // input is ignored until then.
        while (!PlaytimeOverseer.gameHasBooted() || SingletonMono<MenuController>.instance == null)
        {
            yield return delay;
        }

        hasBooted = true;
    }

	void Update () 
	{
        if (!hasBooted)
        {
            return;
        }
		if (Input.GetKeyUp(KeyCode.Escape))
		{
			handleBackButton();
		}
		else
		{
			// The manager is fetched each frame until found, then cached.
			if (supportManager == null)
			{
				supportManager = SingletonMono<ControllerSupportManager>.instance;
			}
			if (supportManager != null)
			{
				if (supportManager.PlayerActions != null)
				{
					if (supportManager.PlayerActions.Menu.WasPressed)
					{
						handleBackButton();
					}
				}
			}
		}
	}

	void handleBackButton()
	{
		MDebug.LogPink("[BackButtonHandler] Back button is happening! Check for tap-to-dismiss panels first");

		// The first handler that returns true consumes the press, so tap-to-dismiss panels win
		// over the close and pause buttons.
		if (handleBackEnabledPanels()) 
		{
			return;
		}

		MDebug.LogPink("[BackButtonHandler] No tap-to-dismiss panels... Check for standard close button");

		if (CloseButton.canHandleBackButton()) 
		{
			return;
		}

		MDebug.LogPink("[BackButtonHandler] Close button is not showing, maybe the pause button?");

		if (CloseButton.canHandlePauseButton()) 
		{
			return;
		}

		MDebug.LogPink("[BackButtonHandler] Pause button is not showing, maybe the pause panel?");

		if (handlePausePanel()) 
		{
			return;
		}

		MDebug.LogPink("[BackButtonHandler] No pause panel... Probably a special case... Check for are you sure panel");

		if (handleAreYouSurePanel()) 
		{
			return;
		}

		MDebug.LogPink("[BackButtonHandler] No bomb panel... Check for main menu panels that aren't the map panel...");

		if (handleMainMenuTypePanels()) 
		{
			return;
		}

		MDebug.LogPink("[BackButtonHandler] No main menu panels that aren't the map panel... Check for app exit I guess...");

		if (handleAppExit()) 
		{
			return;
		}

		MDebug.LogPink("[BackButtonHandler] Please wait may be showing... So we do nuzzink");
	}

	bool handlePausePanel()
	{
		var panel = FindObjectOfType<PausePanel>();

		// Both the menu controller's showing state and an existing PausePanel object are required.
		if (MenuController.panelIsShowing("PausePanel") == true)
		{
			if (panel != null)
			{
				panel.resumeButtonWasPressed();
				return true;
			}
		}

		return false;
	}

	bool handleBackEnabledPanels()
	{
		var panel = FindObjectOfType<BackButtonPanelControl>();

		if (panel == null) 
		{
			return false;
		}

		if (panel.handleBackButton() == true) 
		{
			return true;
		}
		
		return false;
	}

	bool handleAreYouSurePanel()
	{
		var panel = FindObjectOfType<AreYouSurePopup>();

		if (panel == null) 
		{
			return false;
		}

		if (panel.handleBackButton()) 
		{
			return true;
		}
		
		return false;
	}

	bool handleMainMenuTypePanels()
	{
		if (MenuController.panelIsShowing("craftingPanel") || 
            MenuController.panelIsShowing("ShopPanel") || 
            MenuController.panelIsShowing("eventsListPanel") || 
            MenuController.panelIsShowing("ProgressPanel")) 
		{
			// Each of these panels returns to the map through the bottom bar's map button.
			SingletonMono<BottomBar>.instance.mapButtonWasPressed();
			return true;
		}
		return false;
	}

	bool handleAppExit()
	{
		// Back offers to quit only when the main group is showing, and declining does nothing.
		if (MenuController.panelIsShowing(MenuController.mainGroup())) 
		{
			System.Action yesBlock = delegate() 
            {
				Application.Quit();
			};

			System.Action noBlock = delegate() 
            {
				
			};

			AreYouSurePopup.showAreYouSure("MENU_LABEL_QUIT_CONFIRM", null, null, null, yesBlock, noBlock);
			
			return true;
		}
		return false;
	}
}
