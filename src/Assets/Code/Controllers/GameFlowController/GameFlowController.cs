/*
 * Runs the last stages of app start. preBoot registers loot config methods, boots the menu
 * controller and turns off multi-touch. gameStartAfterLoad defers finalBootStep by one frame; that
 * step applies power saving and quality settings, schedules a garbage collection, tells the pause
 * and analytics controllers that boot is done and boots the map. The map's callback closes the
 * boot UI, then shows the update panel, the onboarding or the map panel.
 */
using System;
using UnityEngine;
using InControl;

public sealed class GameFlowController : MonoBehaviour 
{
	public bool limitFPSInEditor = true;

	public const string firstPlaythroughKey = "sfg";

	public void preBoot()
	{
		MDebug.LogGreen( "[GameFlowController] Pre boot" );
		LootDropTableController.instance.registerConfigsMethods();
		SingletonMono<MenuController>.instance.bootstrap();

		Input.multiTouchEnabled = false;
	}

	public void gameStartAfterLoad()
	{
		MDebug.LogGreen( "[GameFlowController] gameStartAfterLoad" );
		AnimationHelper.playOnNextFrame( this, finalBootStep );
	}

	void finalBootStep()
	{
		MDebug.LogGreen( "[GameFlowController] finalBootStep" );
		PowerSavingButton.applyPowerSavingSetting();

		// Do not anti-alias for ultra low end devices
		if( DeviceInfo.deviceQuality ==  DeviceInfo.QualityLevel.ONE )
		{
			// Only the lowest quality level loses anti-aliasing; other levels keep their current
			// setting.
			QualitySettings.antiAliasing = 0;
		}

		doPrecaching();
		
		// B-order GC
		AnimationHelper.playOnNextFrame( this, ()=>
		{
			// The collection runs one frame after this step, not inside it.
			GC.Collect();
		});
		
		// Let the rest of the boot sequence out
		ApplicationPauseController.instance.appDidCompleteBooting();

		SegmentController.appDidBoot();

		// The boot continues in mapControllerBootedCallback once the map has booted.
		MapController.instance.bootstrap( mapControllerBootedCallback );
	}

	void mapControllerBootedCallback()
	{
		PlaytimeOverseer.instance.bootstrap();
		PiffleAnalyticsController.instance.logEventAppOpened();

		BootLoadingPanel.closeBootUI();

		// See if we need to show an update panel
		if( UpdateNeededPanel.needsToShowUpdatePanel() )
		{
			PiffleAnalyticsController.instance.logEventAppNeedsUpdate();
			// When an update is needed, the testbot, the first playthrough and startGame are all
			// skipped.
			MenuController.showUI("UpdateNeededPanel");
		}
		else
		{
			AutotestController.instance.tryStartTestbot();
			if( !handleFirstPlaythrough() )
			{
				startGame();
			}
		}
	}
	
	private void setupDemoGame()
	{
	}

	/// <summary>
	/// Returns true only when the tutorial is incomplete and onboarding was started, which makes
	/// the caller skip startGame. The star count v2 unlock happens for any player without the
	/// tutorial lock, even if onboarding cannot show.
	/// </summary>
	private bool handleFirstPlaythrough()
	{
		if( !GameStateController.itemIsUnlocked( GameStateLocks.firstLevelTutorialComplete ) )
		{
			MDebug.LogOrange( "[GameFlowController] handleFirstPlaythrough" );

			if( EnvironmentController.boolForKey( "convert all players to star count v2" ) )
			{
				GameStateController.unlockItem( GameStateLocks.starCountv2 );
			}
			
			if( OnboardingV3Panel.canShowOnboardingV3() )
			{
				OnboardingV3Panel.startOnboarding();
				return true;
			}

		}

		return false;
	}

	void startGame()
	{
		MenuController.showUI("MapPanel");
	}

	private void doPrecaching()
	{
	}
}
