/*
 * Shows the video options and stores them in PlayerPrefs. The static loader applies saved values
 * at startup, using the current screen and quality values for missing keys. The panel builds its
 * choices when it moves in, cycles resolution and anti-aliasing with wrapping buttons, and uses
 * the active state of the two toggle objects as the fullscreen and vsync choices. Nothing is
 * applied until Apply saves the choices, applies them and posts "ScreenResolutionChanged". In the
 * editor and under the test bot, loading and saving both do nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public sealed class OptionsVideoPanel : MonoBehaviour
{
	public Text ResolutionValue;

	public GameObject FullscreenToggle;

	public GameObject VSyncToggle;

	public Text AntiAliasingValue;

	private Resolution[] supportedResolutions;

	private int currentResolutionIndex;

	/// <summary>
	/// MSAA sample counts accepted by QualitySettings.antiAliasing, with 0 meaning off.
	/// </summary>
	private int[] supportedAntiAliasingValues = new int[]
	{
		0,
		2,
		4,
		8
	};

	private int currentAntiAliasingIndex;

	public static void LoadAndApplyGraphicsSettings()
	{
		if (!Application.isEditor && !AutotestController.isTestbot())
		{
			int resolutionWidth = PlayerPrefs.GetInt("Graphics_ResolutionWidth", Screen.width);
			int resolutionHeight = PlayerPrefs.GetInt("Graphics_ResolutionHeight", Screen.height);
			// When no value is saved, the default comes from the current fullscreen state, so the
			// first run keeps the screen mode it started in.
			bool isFullscreen = PlayerPrefs.GetInt("Graphics_Fullscreen", (!Screen.fullScreen) ? 0 : 1) == 1;
			bool vSyncEnabled = PlayerPrefs.GetInt("Graphics_VSync", 1) > 0;
			int antiAliasing = PlayerPrefs.GetInt("Graphics_AntiAliasing", QualitySettings.antiAliasing);
			Screen.SetResolution(resolutionWidth, resolutionHeight, isFullscreen);
			QualitySettings.vSyncCount = ((!vSyncEnabled) ? 0 : 1);
			QualitySettings.antiAliasing = antiAliasing;
			NotificationServer.instance.postNotification("ScreenResolutionChanged", null, null);
		}
	}

	/// <summary>
	/// Needs UpdateDisplay to have run, because it indexes supportedResolutions by the panel's
	/// current choice.
	/// </summary>
	public void SaveGraphicsSettings()
	{
		if (!Application.isEditor && !AutotestController.isTestbot())
		{
			PlayerPrefs.SetInt("Graphics_ResolutionWidth", this.supportedResolutions[this.currentResolutionIndex].width);
			PlayerPrefs.SetInt("Graphics_ResolutionHeight", this.supportedResolutions[this.currentResolutionIndex].height);
			PlayerPrefs.SetInt("Graphics_Fullscreen", (!this.FullscreenToggle.activeSelf) ? 0 : 1);
			PlayerPrefs.SetInt("Graphics_VSync", (!this.VSyncToggle.activeSelf) ? 0 : 1);
			PlayerPrefs.SetInt("Graphics_AntiAliasing", this.supportedAntiAliasingValues[this.currentAntiAliasingIndex]);
			Screen.SetResolution(this.supportedResolutions[this.currentResolutionIndex].width, this.supportedResolutions[this.currentResolutionIndex].height, this.FullscreenToggle.activeSelf);
			QualitySettings.vSyncCount = ((!this.VSyncToggle.activeSelf) ? 0 : 1);
			QualitySettings.antiAliasing = this.supportedAntiAliasingValues[this.currentAntiAliasingIndex];
			NotificationServer.instance.postNotification("ScreenResolutionChanged", null, null);
		}
	}

	public void panelWillMoveIn()
	{
		this.UpdateDisplay();
	}

	/// <summary>
	/// Selects the first listed resolution with the current width and height, and the anti-aliasing
	/// entry equal to the current setting. Either falls back to index 0 when there is no match, and
	/// at least one resolution must be listed.
	/// </summary>
	private void UpdateDisplay()
	{
		this.supportedResolutions = Screen.resolutions;
		this.currentResolutionIndex = 0;
		for (int i = 0; i < this.supportedResolutions.Length; i++)
		{
			if (Screen.width == this.supportedResolutions[i].width && Screen.height == this.supportedResolutions[i].height)
			{
				this.currentResolutionIndex = i;
				break;
			}
		}
		this.currentAntiAliasingIndex = 0;
		for (int j = 0; j < this.supportedAntiAliasingValues.Length; j++)
		{
			if (QualitySettings.antiAliasing == this.supportedAntiAliasingValues[j])
			{
				this.currentAntiAliasingIndex = j;
				break;
			}
		}
		this.ResolutionValue.text = this.supportedResolutions[this.currentResolutionIndex].width + "x" + this.supportedResolutions[this.currentResolutionIndex].height;
		this.AntiAliasingValue.text = this.supportedAntiAliasingValues[this.currentAntiAliasingIndex] + "x";
		this.FullscreenToggle.SetActive(Screen.fullScreen);
		this.VSyncToggle.SetActive(QualitySettings.vSyncCount > 0);
	}

	public void ResolutionLeftButtonWasPressed()
	{
		// Wraps around: left from the first entry goes to the last, and right from the last goes
		// to the first.
		this.currentResolutionIndex--;
		if (this.currentResolutionIndex < 0)
		{
			this.currentResolutionIndex = this.supportedResolutions.Length - 1;
		}
		this.ResolutionValue.text = this.supportedResolutions[this.currentResolutionIndex].width + "x" + this.supportedResolutions[this.currentResolutionIndex].height;
	}

	public void ResolutionRightButtonWasPressed()
	{
		this.currentResolutionIndex++;
		if (this.currentResolutionIndex >= this.supportedResolutions.Length)
		{
			this.currentResolutionIndex = 0;
		}
		this.ResolutionValue.text = this.supportedResolutions[this.currentResolutionIndex].width + "x" + this.supportedResolutions[this.currentResolutionIndex].height;
	}

	public void FullscreenToggleWasPressed()
	{
		// Only the toggle's look changes here; SaveGraphicsSettings reads activeSelf later.
		this.FullscreenToggle.SetActive(!this.FullscreenToggle.activeSelf);
	}

	public void VSyncToggleWasPressed()
	{
		this.VSyncToggle.SetActive(!this.VSyncToggle.activeSelf);
	}

	public void AntiAliasingLeftButtonWasPressed()
	{
		// With four values, left from 0 (off) wraps to index 3 (8x).
		this.currentAntiAliasingIndex--;
		if (this.currentAntiAliasingIndex < 0)
		{
			this.currentAntiAliasingIndex = this.supportedAntiAliasingValues.Length - 1;
		}
		this.AntiAliasingValue.text = this.supportedAntiAliasingValues[this.currentAntiAliasingIndex] + "x";
	}

	public void AntiAliasingRightButtonWasPressed()
	{
		this.currentAntiAliasingIndex++;
		if (this.currentAntiAliasingIndex >= this.supportedAntiAliasingValues.Length)
		{
			this.currentAntiAliasingIndex = 0;
		}
		this.AntiAliasingValue.text = this.supportedAntiAliasingValues[this.currentAntiAliasingIndex] + "x";
	}

	public void ApplyButtonWasPressed()
	{
		this.SaveGraphicsSettings();
	}
}
