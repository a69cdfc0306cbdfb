/*
 * Decides whether the running build is older than a minimum version read from the environment
 * config. On the update button it logs the tap and opens the store link from config. Versions are
 * compared part by part as dot-separated numbers.
 */
using UnityEngine;

public sealed class UpdateNeededPanel : MonoBehaviour
{
	public string urlConfigKey = "app update url";

	public static bool needsToShowUpdatePanel()
	{
		string minimumVersion = EnvironmentController.stringForKey("minimum bundleversion");
		// When no minimum is configured, no update is ever required.
		if (string.IsNullOrEmpty(minimumVersion))
		{
			return false;
		}
		string currentVersion = EnvironmentController.stringForKey("bundleversion");
		if (string.IsNullOrEmpty(currentVersion))
		{
			MDebug.LogWarning("[UpdateNeededPanel] There is no bundleversion to compare with the minimum version " + minimumVersion);
			return false;
		}
		bool isNeeded = compareVersions(currentVersion, minimumVersion) < 0;
		if (isNeeded)
		{
			MDebug.LogOrange("[UpdateNeededPanel] Version " + currentVersion + " is older than the minimum version " + minimumVersion);
		}
		return isNeeded;
	}

	private static int compareVersions(string a, string b)
	{
		string[] partsA = a.Trim().Split('.');
		string[] partsB = b.Trim().Split('.');
		int count = Mathf.Max(partsA.Length, partsB.Length);
		for (int i = 0; i < count; i++)
		{
			// A missing part counts as 0, so comparing "1.2" with "1.2.1" compares 0 with 1 and
			// reports that an update is needed.
			int valueA = i < partsA.Length ? versionNumber(partsA[i]) : 0;
			int valueB = i < partsB.Length ? versionNumber(partsB[i]) : 0;
			if (valueA != valueB)
			{
				return valueA < valueB ? -1 : 1;
			}
		}
		return 0;
	}

	private static int versionNumber(string part)
	{
		int value = 0;
		// Only leading digits count: "10b" reads as 10 and "rc1" as 0, so "1.10" is newer than
		// "1.9".
		for (int i = 0; i < part.Length && char.IsDigit(part[i]); i++)
		{
			value = value * 10 + (part[i] - '0');
		}
		return value;
	}

	public void updateButtonWasPressed()
	{
		PiffleAnalyticsController.instance.logEventAppNeedsUpdateDidPress();
		string url = EnvironmentController.stringForKey(urlConfigKey);
		if (string.IsNullOrEmpty(url))
		{
			MDebug.LogError("[UpdateNeededPanel] There is no store link under '" + urlConfigKey + "'");
			return;
		}
		Application.OpenURL(url);
	}
}
