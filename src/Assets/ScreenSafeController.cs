/*
 * Shrinks and shifts its UI so it fits inside the screen's safe area. It computes this on Awake
 * and again on each ScreenResolutionChanged notification, which it listens for from Start until
 * destroyed. forceiPhoneX sets a shared flag that replaces the real safe area with fixed top and
 * bottom insets.
 */
using UnityEngine;

public sealed class ScreenSafeController : MonoBehaviour
{
	public static bool editorFakeIphoneX;

	public float iPhoneXTopInsetPercentage = 44f / 812f;

	public float iPhoneXBottomInsetPercentage = 34f / 812f;

	public float scale = 1f;

	private RectTransform myRect;

	private void Awake()
	{
		updateSafeArea();
	}

	private void Start()
	{
		NotificationServer.instance.addObserver(gameObject, "ScreenResolutionChanged", updateSafeArea);
	}

	private void OnDestroy()
	{
		NotificationServer.instance.removeObserver(gameObject, "ScreenResolutionChanged");
	}

	public void forceiPhoneX()
	{
		editorFakeIphoneX = true;
		updateSafeArea();
	}

	private void updateSafeArea()
	{
		float screenWidth = Mathf.Max(1, Screen.width);
		float screenHeight = Mathf.Max(1, Screen.height);
		Rect safeArea = Screen.safeArea;
		if (editorFakeIphoneX)
		{
			float top = screenHeight * iPhoneXTopInsetPercentage;
			float bottom = screenHeight * iPhoneXBottomInsetPercentage;
			safeArea = new Rect(0f, bottom, screenWidth, screenHeight - top - bottom);
		}
		// The scale is the smaller of the width and height ratios: on an 812-pixel-high screen
		// with the fake insets, the safe height is 734, giving 0.904.
		scale = Mathf.Clamp01(Mathf.Min(safeArea.width / screenWidth, safeArea.height / screenHeight));
		if (scale <= 0f)
		{
			scale = 1f;
		}
		if (myRect == null)
		{
			myRect = GetComponent<RectTransform>();
		}
		transform.localScale = new Vector3(scale, scale, 1f);
		if (myRect != null)
		{
			float unitsPerPixel = 1f;
			if (SingletonMono<MenuController>.instance != null)
			{
				unitsPerPixel = 1f / SingletonMono<MenuController>.instance.verticalScaleFactor();
			}
			// The panel moves by the distance from the screen center to the safe area's center,
			// converted from pixels to UI units.
			Vector2 offset = safeArea.center - new Vector2(screenWidth * 0.5f, screenHeight * 0.5f);
			myRect.anchoredPosition = offset * unitsPerPixel;
		}
		MDebug.Log("[ScreenSafeController] safe area scale " + scale.ToString("0.000"));
	}
}
