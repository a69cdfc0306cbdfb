/*
 * Opens a URL read from config by key, logging analytics first. The bug-report variant fills
 * numbered placeholders with build, device and progress details before opening the URL.
 */
using System;
using System.Text;
using UnityEngine;

public sealed class MenuButtonOpenURL : MonoBehaviour {
	public string urlConfigKey = "report a bug url";
	
	public void buttonWasPressed() {
		PiffleAnalyticsController.instance.logEventCrossPromotion(urlConfigKey);
		string url = EnvironmentController.stringForKey(urlConfigKey);
		// An extra privacy event is logged when the configured URL is the same as the privacy
		// policy URL.
		if(url.Equals(EnvironmentController.stringForKey("privacy policy url"))) {
			PiffleAnalyticsController.instance.logNonCriticalEvent("OPTIONS_PRIVACY");
		}
		Application.OpenURL(url);
	}

	public void bugReportButtonWasPressed() {
		string bundleVersion = EnvironmentController.stringForKey("bundleversion");
		// Placeholders <1> to <6> are swapped for bundle version, Base64 OS name, lower-case
		// marketplace, Base64 device model, highest main-map level and last level played.
		var url = EnvironmentController.stringForKey(urlConfigKey).Replace("<1>", bundleVersion);

		PiffleAnalyticsController.instance.logNonCriticalEvent("OPTIONS_SUPPORT");

		// do before level and playtime to preserve parameterization
		url = url.Replace("<2>", System.Convert.ToBase64String(Encoding.UTF8.GetBytes(SystemInfo.operatingSystem)));
		url = url.Replace("<3>", EnvironmentController.marketplace().ToString().ToLower());
		url = url.Replace("<4>", System.Convert.ToBase64String(Encoding.UTF8.GetBytes(SystemInfo.deviceModel)));
		// If either singleton is missing, the null-conditional chain yields null and "-1" is used
		// instead.
		url = url.Replace("<5>", SingletonMono<LevelController>.instance?.highestLevelUnlocked("main").ToString() ?? "-1");
		url = url.Replace("<6>", SingletonMono<PlaytimeOverseer>.instance?.mostRecentLevelPlayed ?? "-1");

		Application.OpenURL(url);
	}
}
